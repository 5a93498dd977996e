namespace SYDENOR
{
    /// <summary>
    /// Base of the data nodes holding other nodes (ListData, DictionaryData). It links each child
    /// it takes to itself and to its root, and unlinks the ones it lets go.
    /// </summary>
    public abstract class ContainerData : AbstractData
    {
        /// <summary>
        /// The child joins this container and the root of its tree. A null entry is kept as is.
        /// </summary>
        protected void AttachChild(AbstractData child)
        {
            if (child == null)
            {
                return;
            }

            child.Parent = this;
            child.SetRootInHierarchy(Root);
        }

        /// <summary>
        /// The child leaves this container and the tree's root. Accepts null, as entries replaced
        /// through the indexers may be null.
        /// </summary>
        protected void DetachChild(AbstractData child)
        {
            if (child == null)
            {
                return;
            }

            child.Parent = null;
            child.SetRootInHierarchy(null);
        }

        /// <summary>
        /// Containers print as their JSON text, which DataFactory.CreateFromJson reads back.
        /// </summary>
        public override string ToString()
        {
            return Serialize();
        }
    }
}
