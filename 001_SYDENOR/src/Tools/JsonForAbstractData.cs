namespace SYDENOR.Tools
{
    /// <summary>
    /// JSON helpers working on data trees rather than on plain objects.
    /// </summary>
    public static class JsonForAbstractData
    {
        /// <summary>
        /// Reads JSON text into a data tree; blank text gives null.
        /// </summary>
        public static AbstractData Deserialize(string json)
        {
            return DataFactory.CreateFromJson(json);
        }

        /// <summary>
        /// The int stored under key, for data read as a dictionary. Throws when data is not a
        /// DictionaryData, when the key is missing or when it holds another type.
        /// </summary>
        public static int GetInt(this AbstractData data, string key)
        {
            return ((DictionaryData)data).GetInt(key);
        }
    }
}
