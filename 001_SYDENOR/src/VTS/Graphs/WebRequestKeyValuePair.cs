/*
 * One key/value entry of a web request's GET or POST list; both strings default to empty.
 */
namespace SYDENOR.VTS.Graphs
{

    public class WebRequestKeyValuePair : DataObject
    {

        public StringData Key { get; private set; }
        public StringData Value { get; private set; }

        protected override void Create(bool isNew)
        {
            Key = Data.GetOrCreate("Key", string.Empty);
            Value = Data.GetOrCreate("Value", string.Empty);
        }
    }
}
