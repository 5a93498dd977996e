/*
 * Data object holding one condition expression string, saved under key "e" with "Expression"
 * passed as a second key.
 */
using SYDENOR.ExpressionParsing;

namespace SYDENOR.VTS.Graphs
{
    public class Condition : DataObject
    {
        public StringData Expression { get; private set; }

        protected override void Create(bool isNew)
        {
            Expression = Data.GetOrCreate("e", "Expression", string.Empty);
        }
    }
}
