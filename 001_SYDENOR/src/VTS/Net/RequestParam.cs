/*
 * A read-only name and value pair, collected by PostDataInfo and read when requests are encoded.
 */
namespace SYDENOR.VTS.Net
{
    public class RequestParam
    {
        public string Name { get; }

        public object Value { get; }

        public RequestParam(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
