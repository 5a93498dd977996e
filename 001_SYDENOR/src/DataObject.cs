namespace SYDENOR
{
    /// <summary>
    /// dataObject is a representation of a dictionaryData that is typed.
    /// </summary>
    /// <remarks>
    ///     <para> the class allows to bind it through a ObservableDictionary of abstractData or directly access its content as a property</para>
    ///     <para> our framework has been using extension on dictionaryData to access our data dictionary indexer in a typed fashion</para>
    ///     <para> the issue with extension is that it clutter the dataDictionary, and its not clear how we should bind our object
    /// </para>
    /// <para> dataObject solves those issue but require the user to go through the mental sink of mapping its data schematics to a dataObject</para>
    /// <para> this turned out to be easier as you can basically define your data schematics as dataObject, 
    /// and your programmer is forced to get some reflexion and documentation on how its data can be serialized<see cref="DataExporter"/>  </para>
    /// </remarks>
    public class DataObject
    {
        /// <summary>
        /// the dictionary of abstract data linked to this dataObject
        /// </summary>
        public DictionaryData Data { get; protected set; }
        /// <summary>
        /// A null argument builds a new empty dictionary and Create(true) runs; otherwise the given
        /// data must be a DictionaryData or the cast throws.
        /// </summary>
        public void Create(AbstractData data = null)
        {
            var isNew = data == null;
            Data = isNew ? new DictionaryData() : (DictionaryData)data;
            Create(isNew);
        }

        /// <summary>
        /// called once after we source is known and once after the source is set for specialized member creation of the object
        /// </summary>
        /// <param name="isNew"></param>
        protected virtual void Create(bool isNew)
        {
            
        }

        public string Serialize()
        {
            return Data.Serialize();
        }
        
        public string SerializeHumanReadable()
        {
            return Data.Serialize(true);
        }

        /// <summary>
        /// Construction is two-phase because new() constraints allow no arguments; subclasses set
        /// up members in Create(bool) instead of constructors.
        /// </summary>
        public static T Create<T>(AbstractData data = null) where T : DataObject, new()
        {
            var obj = new T();
            obj.Create(data);
            return obj;
        }
        
        public static T Clone<T>(T dataObject) where T : DataObject, new()
        {
            var obj = new T();
            // The clone wraps a cloned dictionary, so edits to it do not reach the original.
            obj.Create(dataObject.Data.Clone());
            return obj;
        }

        public T GetAndRemove<T>(string key) where T:AbstractData
        {
            return Data.GetAndRemove<T>(key);
        }

        /// <summary>
        /// copy the other DataObject content into this one, its pretty much equivalent if you did two serialize/deserialize DataObjects
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool CopyFrom(DataObject other, bool removeOthers = true)
        {
            // Only objects of exactly the same runtime type copy; a subclass or base instance
            // returns false and nothing changes.
            if (GetType() != other.GetType())
            {
                return false;
            }
            
            Data.CopyFrom(other.Data, removeOthers);
            return true;
        }
    }
}
