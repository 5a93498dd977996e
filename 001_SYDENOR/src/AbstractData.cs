using System;
using System.Collections.Generic;

namespace SYDENOR
{
    /// <summary>
    /// Base of every node of a data tree: values (ValueData) and containers (ListData,
    /// DictionaryData). A node knows the container holding it and the DataRoot of its tree, so it
    /// can give its location from the root and report its changes there.
    /// </summary>
    public abstract class AbstractData
    {
        /// <summary>
        /// The root of the tree this node belongs to; null while the node is not under a DataRoot.
        /// </summary>
        public DataRoot Root { get; private set; }

        /// <summary>
        /// The container holding this node; null for the top node. Set by ContainerData when it
        /// attaches or detaches a child.
        /// </summary>
        internal ContainerData Parent { get; set; }

        /// <summary>
        /// Deep copy, with no parent and no root.
        /// </summary>
        public abstract AbstractData Clone();

        /// <summary>
        /// Copies other into this node in place. Returns false, changing nothing, when other is not
        /// of a type this node can copy from.
        /// </summary>
        public abstract bool CopyFrom(AbstractData other, bool removeOthers = true);

        /// <summary>
        /// Reads a plain object as given by Json.Deserialize (dictionary, list, string, bool,
        /// number) into this node.
        /// </summary>
        public abstract void Read(object obj);

        /// <summary>
        /// Gives this node as plain objects, the form Json.Serialize writes.
        /// </summary>
        public abstract object Write();

        public abstract object GetValueAsObject();

        public abstract bool IsAtDefaultValue();

        /// <summary>
        /// Walks location from index onward and gives the node found there, or null.
        /// </summary>
        public abstract AbstractData SelectData(List<object> location, int index = 0);

        /// <summary>
        /// A destroyed node no longer reports its changes to the root.
        /// </summary>
        public virtual void Destroy()
        {
            Root = null;
        }

        public virtual void SetRootInHierarchy(DataRoot root)
        {
            Root = root;
        }

        /// <summary>
        /// Adds this node to result when it matches; containers then search their children.
        /// </summary>
        public virtual void FindAll(Predicate<AbstractData> match, List<AbstractData> result)
        {
            if (match(this))
            {
                result.Add(this);
            }
        }

        public List<T> FindAll<T>() where T : AbstractData
        {
            var found = new List<AbstractData>();
            FindAll(data => data is T, found);

            return found.ConvertAll(data => (T)data);
        }

        /// <summary>
        /// The keys and indexes leading from the root data to this node: empty for the root data
        /// itself, null when the node is not under a root.
        /// </summary>
        public List<object> GetLocation()
        {
            if (Parent != null)
            {
                return Parent.GetLocationOf(this);
            }

            return Root != null && Root.Data == this ? new List<object>() : null;
        }

        /// <summary>
        /// The location of one of the children of this node. A value has no children, so it
        /// locates none.
        /// </summary>
        protected virtual List<object> GetLocationOf(AbstractData data)
        {
            return null;
        }

        /// <summary>
        /// Takes one of the children of this node out of it. A value has no children to remove.
        /// </summary>
        protected virtual void RemoveFromHierarchy(AbstractData data)
        {
        }

        public string Serialize(bool format = false)
        {
            return Json.Serialize(Write(), format);
        }
    }
}
