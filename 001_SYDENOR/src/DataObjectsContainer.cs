using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SYDENOR
{
    /// <summary>
    /// <see cref="GenericDataObjectsContainer{T}"/>
    /// the generic implementation of dataObjectContainer refers only to dataObject that are defined in UnityDataMonitor
    /// </summary>
    /// <remarks>
    /// this container makes a easier job when serializing interdependent dataObject. [in which the lifetime of one dataObject is handled by the other]
    /// </remarks>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DataObjectsContainer : GenericDataObjectsContainer<DataObject>
    {
        public DataObjectsContainer(DictionaryData container) : base(container) { }
    }

    /// <summary>
    /// this is an utility class to store dataObject that are dependent on each other. It allows to make both object lifetime 
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class GenericDataObjectsContainer<T> where T : DataObject, new() //the base object type
    {
        private DictionaryData _data;
        public Dictionary<string, T> DataObjects { get; private set; }
        public GenericDataObjectsContainer(DictionaryData container)
        {
            _data = container;
            DataObjects = new Dictionary<string, T>();
        }

        /// <summary>
        /// gets the sub data object identified by the type parameter name. Should be typed as T
        /// </summary>
        /// <returns></returns>
        public Y Get<Y>() where Y : T, new()
        {
            // The slot key is the short type name, so two types with the same name in different
            // namespaces share one entry.
            var typeName = typeof(Y).Name;
            if (DataObjects.ContainsKey(typeName))
            {
                return DataObjects[typeName] as Y;
            }
            // Sub-objects are cached, so repeated Get calls return the same instance bound to the
            // same sub-dictionary.
            var dataObject = DataObject.Create<Y>(_data.GetOrCreateDictionary(typeName));
            DataObjects.Add(typeName, dataObject);
            return dataObject;
        }
        
        /// <summary>
        /// remove the sub dataObject identified by the type parameter name. Should be typed as T
        /// </summary>
        /// <returns></returns>
        public void Remove<Y>() where Y : T, new()
        {
            var typeName = typeof(Y).Name;
            // The cache entry is dropped only when the key exists in the data; otherwise both are
            // left unchanged.
            if (!_data.ContainsKey(typeName))
            {
                return;
            }
            _data.Remove(typeName);
            DataObjects.Remove(typeName);
        }
    }
}
