/*
 * Trace entry stored as a data object, with an action string, a date string and an optional
 * details dictionary.
 */
namespace SYDENOR.VTS
{
    public class TraceData : DataObject
    {
        public StringData DataAction { get; private set; }
        public StringData Date { get; private set; }

        public DictionaryData Detail { get; set; }

        protected override void Create(bool isNew)
        {
            // Both keys start empty, and the caller fills them in after creation.
            DataAction = Data.GetOrCreate("data", string.Empty);
            Date = Data.GetOrCreate("date", string.Empty);
        }

        public void AddDetails(DictionaryData details)
        {
            Data.AddDictionary("detail", details);
        }
    }
}
