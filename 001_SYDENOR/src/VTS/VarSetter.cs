/*
 * Stores a variable assignment as three persistent fields: target name, expression and execution
 * mode. It also derives the assignment's on-screen label. In execution mode only the expression is
 * shown; otherwise the label reads name ◀ expression, with "?" standing for a missing side.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS
{
    public class VarSetter : DataObject
    {
        public const string ASSIGN_STRING = " ◀ ";

        public StringData VariableName { get; private set; }
        public StringData Expression { get; private set; }
        public BoolData ExecMode { get; private set; }

        protected override void Create(bool isNew)
        {
            VariableName = Data.GetOrCreate("v", "VarName", string.Empty);
            Expression = Data.GetOrCreate("e", "Expression", string.Empty);
            ExecMode = Data.GetOrCreate("x", "Exec", false);
        }

        /// <summary>
        /// expressionOffset is the index where the expression starts in displayString. Example:
        /// name "x" and expression "1" give "x ◀ 1" with offset 1 + 3 = 4.
        /// </summary>
        public void GetDisplayString(out string displayString, out int expressionOffset, out float lineSpacing)
        {
            bool variableNameIsNotEmpty = !string.IsNullOrEmpty(VariableName.Value);
            bool expressionIsNotEmpty = !string.IsNullOrEmpty(Expression.Value);
            const string UNKNOWN_VALUE = "?";

            if (ExecMode.Value)
            {
                lineSpacing = -10f;
                expressionOffset = 0;
                displayString = expressionIsNotEmpty ? Expression.Value : UNKNOWN_VALUE;
                return;
            }

            lineSpacing = -50f;
            expressionOffset = VariableName.Value.Length + ASSIGN_STRING.Length;
            if (variableNameIsNotEmpty && expressionIsNotEmpty)
            {
                displayString = VariableName.Value + ASSIGN_STRING + Expression.Value;
            }
            else if (!variableNameIsNotEmpty && !expressionIsNotEmpty)
            {
                displayString = "-";
            }
            else
            {
                if (variableNameIsNotEmpty)
                {
                    displayString = VariableName.Value + ASSIGN_STRING + UNKNOWN_VALUE;
                }
                else
                {
                    // The name is replaced by "?", so the offset is recomputed from that
                    // placeholder.
                    expressionOffset = UNKNOWN_VALUE.Length + ASSIGN_STRING.Length;
                    displayString = UNKNOWN_VALUE + ASSIGN_STRING + Expression.Value;
                }
            }
        }

        /// <summary>
        /// Warns when execution mode disagrees with the expression, since the mode is expected
        /// exactly when the expression is a single call to a function with a void overload. Empty
        /// or unparsable expressions never warn; for example, "a+1" with execution mode on does
        /// warn.
        /// </summary>
        public bool ShouldShowExecModeWarning()
        {
            if (!Expression.HasValue)
                return false;

            // Names resolve to null, because only the parsed structure is inspected.
            var parser = new ExpressionParser(_ => null);
            Expression expr;
            try
            {
                expr = parser.ParseExpression(Expression.Value);
            }
            catch (System.Exception)
            {
                return false;
            }

            bool hasVoidOverload = expr.Cells.Count == 1 && expr.Cells.First.Value.Operand is FunctionOperand functionOperand && functionOperand.Function.HasVoidOverload();
            return hasVoidOverload != ExecMode.Value;
        }
    }
}
