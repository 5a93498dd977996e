/*
 * Delegate type that takes an object array of arguments and returns an object result.
 */
namespace SYDENOR.ExpressionParsing
{
    public delegate object ParserActionDelegate(object[] args);
}
