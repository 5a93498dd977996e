/*
 * Turns a block type string, or serialized data carrying one, into a Block. It looks up the
 * ConstructorInfo registered for that type and falls back to the default delegate passed to the
 * factory when there is none. Every path ends in the four-argument Create. That overload attaches
 * the owner graph, then passes the data, or null for a new block, to the block's Create.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// A factory to build a block by its type.
    /// </summary>
    public class BlockFactory
    {
        public string GroupBlockType { get; set; }

        public List<ConstructorInfo> Constructors { get; private set; } = new List<ConstructorInfo>();
        public Dictionary<string, ConstructorInfo> ConstructorsByType { get; private set; } = new Dictionary<string, ConstructorInfo>();
        private DefaultBlockConstructor _defaultConstructor;
        
        public BlockFactory(DefaultBlockConstructor defaultConstructor)
        {
            _defaultConstructor = defaultConstructor;
        }

        public Block Create(Graph owner, AbstractData data)
        {
            // Data without a type, or with an empty one, produces null rather than a block.
            string blockType = ((DictionaryData)data).GetString(Block.BLOCK_TYPE_KEY);
            if (string.IsNullOrEmpty(blockType))
                return null;
            return Create(owner, blockType, data);
        }

        public Block Create(Graph owner, string blockType, AbstractData data = null)
        {
            ConstructorsByType.TryGetValue(blockType, out ConstructorInfo constructorInfo);
            return Create(owner, blockType, constructorInfo, data);
        }

        public TBlock Create<TBlock>(Graph owner) where TBlock : Block, new()
        {
            string blockType = Block.GetTypeKey<TBlock>();
            // The type key comes from the class name, so the result is null if the block built for
            // that key is not a TBlock.
            return Create(owner, blockType) as TBlock;
        }

        public Block Create(Graph owner, string blockType, ConstructorInfo constructorInfo, AbstractData data = null)
        {
            Block block = null;
            if (constructorInfo != null)
                block = constructorInfo.constructor(owner);
            else
                block = _defaultConstructor(blockType, owner);

            block.SetOwner(owner);
            block.Create(data);
            return block;
        }

        public void AddConstructor(ConstructorInfo constructorInfo)
        {
            // Every entry goes into Constructors, null included. Only the first constructor for
            // each type reaches ConstructorsByType; later ones with the same type are logged and
            // never found by lookups.
            Constructors.Add(constructorInfo);
            if (constructorInfo != null)
            {
                if (ConstructorsByType.ContainsKey(constructorInfo.constructorType))
                {
                    Debug.LogError("Multiple constructor type: " + constructorInfo.constructorType);
                }
                else
                { 
                    ConstructorsByType.Add(constructorInfo.constructorType, constructorInfo);
                }
            }
        }

        public bool HasType(string type)
        {
            return ConstructorsByType.ContainsKey(type);
        }
    }
}
