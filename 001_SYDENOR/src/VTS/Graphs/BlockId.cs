using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// A representation of a block path that can be used as a id
    /// </summary>
    public class BlockID
    {
        /// <summary>
        /// Block IDs from the outermost container down to the block.
        /// </summary>
        public List<int> list;

        public BlockID(Block block)
        {
            list = block.GetFullID();
        }

        public override bool Equals(object obj)
        {
            BlockID other = obj as BlockID;
            if (other == null || other.list.Count != list.Count)
                return false;

            for (int i = 0; i < list.Count; i++)
            {
                if (!Equals(list[i], other.list[i]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // This hash is computed from the block path, so equal IDs hash alike.
            unchecked
            {
                int hash = 17;
                foreach (int id in list)
                    hash = hash * 31 + id;
                return hash;
            }
        }

        public override string ToString()
        {
            return list.ToStringList("-");
        }
    }
}
