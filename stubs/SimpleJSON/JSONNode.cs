// Stand-in for SimpleJSON: the scripts import its namespace and call none of it.
namespace SimpleJSON
{
    /// <summary>
    /// Entry point of the JSON reader; no script reads JSON through it.
    /// </summary>
    public static class JSON
    {
    }
}
