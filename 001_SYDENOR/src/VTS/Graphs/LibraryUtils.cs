/*
 * Builds the block library list. Every GameObject in the Resources folder named after the
 * BlockInfo type is loaded, and those carrying a BlockInfoContainer are kept and tagged with their
 * block type. The list is then ordered by the optional LibraryOrder text resource; without that
 * resource it stays in load order.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class LibraryUtils
    {
        public static List<BlockInfoContainer> LoadBlockList()
        {
            GameObject[] blockPrefabs = Resources.LoadAll<GameObject>(typeof(BlockInfo).Name);
            var infoList = new List<BlockInfoContainer>();
            foreach (var prefab in blockPrefabs)
            {
                var blockInfo = prefab.GetComponent<BlockInfoContainer>();
                // Prefabs without the component are left out of the list.
                if (blockInfo == null) continue;
                blockInfo.BlockType = blockInfo.GetBlockTypeFromComponentName();
                infoList.Add(blockInfo);
            }

            var positionByBlock = GetPositionByBlock();
            if (positionByBlock != null)
            {
                // Types missing from the order file get position 0 through TryGetValue. Listed
                // types start at 1, so missing types sort ahead of every listed one.
                infoList.Sort((a, b) =>
                {
                    positionByBlock.TryGetValue(a.BlockType, out var positionA);
                    positionByBlock.TryGetValue(b.BlockType, out var positionB);
                    return positionA.CompareTo(positionB);
                });
            }

            return infoList;
        }

        // returns the position of each block type, read from the LibraryOrder file
        private static Dictionary<string, int> GetPositionByBlock()
        {
            var orderAsset = Resources.Load<TextAsset>("LibraryOrder");

            if (orderAsset == null)
            {
                return null;
            }

            var positions = new Dictionary<string, int>();
            var currentPosition = 0;
            using (var reader = new StringReader(orderAsset.text))
            {
                // Blank lines and lines starting with // are skipped and take no position, so the
                // third real line gets position 3. A type listed twice keeps its last position.
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    line = line.Trim();
                    if (string.IsNullOrEmpty(line) || line.StartsWith("//"))
                    {
                        continue;
                    }

                    currentPosition++;
                    positions[line] = currentPosition;
                }
            }
            return positions;
        }
    }
}
