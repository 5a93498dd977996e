namespace SYDENOR.VTS.PL.ExpressionParsing
{
    /// <summary>
    /// Marks the parser functions that act on the running session itself (commits, restart,
    /// exit) rather than returning a value.
    /// </summary>
    public interface ISFFunction
    {
    }
}
