/*
 * Walks InteractiveZoneBlocks through scene graphs, recursively, to see which scene zones are
 * referenced. IsZoneUsed checks the engine's current scene, FindReferences lists each block that
 * uses an ID, and CleanObsoleteZones deletes, in every scene of a project, the zones no block
 * refers to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYDENOR.VTS.Graphs
{
    public static class InteractiveZoneUtils
    {
        public static bool IsZoneUsed(InteractiveZoneData zone)
        {
            return IsZoneUsed(zone.ID.Value);
        }
        public static bool IsZoneUsed(string ID)
        {
            var allBlocks = VTSEngine.Instance.Scene.Graph.GetBlocksRecursively<InteractiveZoneBlock>();
            foreach (var block in allBlocks)
            {
                if (block.EditZones.Find(Z => Z.ZoneID.Value == ID) != null)
                {
                    return true;
                }
            }
            return false;
        }

        public static List<DataRef> FindReferences(Scene scene, string ID)
        {
            var ret = new List<DataRef>();

            var allBlocks = scene.Graph.GetBlocksRecursively<InteractiveZoneBlock>();
            foreach (var block in allBlocks)
            {
                // A block is listed once even if several of its edit zones share the ID.
                if (block.ContainsZone(ID))
                {
                    ret.Add(new DataRef(VTSEngine.Instance.Scenario, block, null));
                }
            }

            return ret;
        }

        /// <summary>
        /// Clear zones locals to blocks in scenes.
        /// </summary>
        public static void CleanObsoleteZones(Project project)
        {
            // Only zone records are removed; LastEditedEditZones is left as is, and a scene with
            // no such block loses all of its zones.
            foreach (var scene in project.GetAllScenes())
            {
                var usedZones = new HashSet<string>();
                foreach (var block in scene.Graph.GetBlocksRecursively<InteractiveZoneBlock>())
                {
                    foreach (var editZone in block.EditZones)
                    {
                        usedZones.Add(editZone.ZoneID.Value);
                    }
                }

                var zones = scene.AdditionalData.Get<InteractiveZoneGlobalData>().Zones;
                zones.RemoveAll(z => !usedZones.Contains(z.ID.Value));
            }
        }
    }
}
