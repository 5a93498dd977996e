/*
 * Splits a template string into constant text and {expression|replacement|format} tokens, parses
 * each token's expression once, and re-evaluates only tokens that reference variables each time
 * the text is produced. The constructor runs BreakDownIntoCells, which builds TextCell objects in
 * source order; cells whose expression has no external variable are evaluated once at
 * construction. GetText first calls SetCellsValues to refresh variable cells against
 * VariablesManager, then concatenates every cell's value. Parse and evaluation errors go to the
 * exception delegate, or to a Unity warning when there is none, and a failing token shows its
 * replacement or its raw text.
 */
using SYDENOR.ExpressionParsing;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SYDENOR.VTS
{
    public class FormattedVariableText
    {
        /// <summary>
        /// Custom .NET numeric format with at least one integer digit and one to three decimals:
        /// 3.14159 becomes "3.142" and 2 becomes "2.0". ToString gets no format provider, so the
        /// decimal separator follows the current culture.
        /// </summary>
        public const string DEFAULT_FLOAT_FORMAT = "0.0##";

        private string _text;
        private TextFormatExceptionDelegate _exceptionDelegate;

        public VariablesManager VariablesManager { get; }
        /// <summary>
        /// Set as soon as a {...} token with content is found, and reset to false when breaking the
        /// text down fails.
        /// </summary>
        public bool ContainsVariables { get; private set; }

        /// <summary>
        /// Ordered segments of the source text; concatenating their values in order gives the
        /// rendered string.
        /// </summary>
        public List<TextCell> Cells { get; } = new List<TextCell>();

        public FormattedVariableText(string text, VariablesManager variablesManager, TextFormatExceptionDelegate exceptionDelegate)
        {
            _text = text;
            VariablesManager = variablesManager;
            _exceptionDelegate = exceptionDelegate;
            // Any failure while splitting leaves a single constant cell holding the raw text, so
            // GetText still returns the original string instead of throwing.
            try
            {
                BreakDownIntoCells(text);
            }
            catch (System.Exception exception)
            {
                Debug.LogError(exception.StackTrace);
                Cells.Clear();
                Cells.Add(new TextCell(text, _exceptionDelegate));
                ContainsVariables = false;
            }
        }

        /// <summary>
        /// Variable resolver handed to the ExpressionParser. It reads the current value from
        /// VariablesManager and throws UnknownVariableException for a name it doesn't hold.
        /// </summary>
        object EvaluateVariable(string variableName)
        {
            if (!VariablesManager.TryGetValue(variableName, out object value))
            {
                throw new UnknownVariableException(variableName);
            }

            return value;
        }

        /// <summary>
        /// Collects distinct names across all cells. Only variable cells are visited, and those are
        /// exactly the cells whose variables list is non-null.
        /// </summary>
        public HashSet<string> GetUsedVariables()
        {
            HashSet<string> usedVars = new HashSet<string>();

            foreach (var cell in Cells)
            {
                if (cell.isVariable)
                {
                    foreach (var cellVar in cell.variables)
                    {
                        usedVars.Add(cellVar.variableName);
                    }
                }
            }

            return usedVars;
        }

        public string GetText()
        {
            // SetCellsValues both refreshes the variable cells and returns their combined length,
            // which becomes the builder's capacity. It must run before the loop reads the values.
            StringBuilder textContent = new StringBuilder(SetCellsValues());
            foreach (TextCell component in Cells)
            {
                textContent.Append(component.value);
            }
            return textContent.ToString();
        }

        public int SetCellsValues()
        {
            int totalLength = 0;
            foreach (TextCell component in Cells)
            {
                if (component.isVariable)
                {
                    component.UpdateVariableValue();
                }
                // Constant cells and constant expressions keep the value set at construction.
                totalLength += component.value.Length;
            }
            return totalLength;
        }

        /// <summary>
        /// Scans once for {...} tokens. Example: "Score: {s|N/A|0.00} pts" yields the cell "Score:
        /// ", a token cell with expression s, replacement N/A and format 0.00, then " pts". A '{'
        /// met before the closing '}' restarts the token, so "{a{b}" gives constant "{a" and token
        /// "{b}"; "{}" stays plain text.
        /// </summary>
        void BreakDownIntoCells(string text)
        {
            int varOpenIndex = -1;
            int lastCloseIndex = -1;
            ExpressionParser parser = new ExpressionParser(EvaluateVariable);

            int length = text.Length;
            for (int i = 0; i < length; ++i)
            {
                char c = text[i];
                if (c == '{')
                {
                    varOpenIndex = i;
                }
                else if (c == '}' && varOpenIndex >= 0 && i - varOpenIndex > 1)
                {
                    // Empty variables are not processed.
                    ContainsVariables = true;
                    // Text between the previous token's '}' (or the start of the string) and this
                    // '{' becomes a constant cell; empty spans are dropped.
                    RegisterConstantTextCell(text, lastCloseIndex + 1, varOpenIndex);

                    string fullToken = text.Substring(varOpenIndex, i - varOpenIndex + 1);
                    // Strips the braces and splits on '|' into the expression, an optional
                    // replacement and an optional number format; any further parts are ignored.
                    string[] splitVariable = fullToken.Substring(1, fullToken.Length - 2).Split('|');
                    string varName = splitVariable[0];

                    Expression expression = null;
                    // A parse failure is reported but not rethrown. The cell is still added with a
                    // null expression, so it acts as constant text showing the raw token.
                    try
                    {
                        expression = parser.ParseExpression(varName);
                    }
                    catch (System.Exception ex)
                    {
                        if (_exceptionDelegate != null)
                        {
                            _exceptionDelegate(varName, ex);
                        }
                        else
                        {
                            Debug.LogWarning(ex);
                        }
                    }

                    string replacement = splitVariable.Length > 1 ? splitVariable[1] : null;
                    string numberFormat = splitVariable.Length > 2 ? splitVariable[2] : null;

                    Cells.Add(new TextCell(fullToken, _exceptionDelegate, fullToken, expression, replacement, numberFormat));
                    lastCloseIndex = i;
                    varOpenIndex = -1;
                }
            }

            // Adds the text after the last token, or the whole string when no token matched.
            RegisterConstantTextCell(text, lastCloseIndex + 1, length);
        }

        void RegisterConstantTextCell(string text, int startIndex, int endIndex)
        {
            string constantContent = text.Substring(startIndex, endIndex - startIndex);
            if (constantContent.Length > 0)
            {
                Cells.Add(new TextCell(constantContent, _exceptionDelegate));
            }
        }

        /// <summary>
        /// One segment of the template. Only cells whose expression contains at least one
        /// ExternalVariableOperand count as variable cells; the others are computed once in the
        /// constructor and never refreshed.
        /// </summary>
        public class TextCell
        {
            public readonly bool isVariable;
            public string value;
            public readonly string fullToken;
            public readonly Expression expression;
            public readonly string replacement;
            public readonly string numberFormat;
            public readonly List<CellVariable> variables;

            private readonly TextFormatExceptionDelegate _exceptionDelegate;

            public TextCell(string value, TextFormatExceptionDelegate exceptionDelegate)
                : this(value, exceptionDelegate, null, null, null, null)
            {
            }

            public TextCell(string value, TextFormatExceptionDelegate exceptionDelegate, string fullToken,
                Expression expression, string replacement, string numberFormat)
            {
                this.value = value;
                this.fullToken = fullToken;
                _exceptionDelegate = exceptionDelegate;

                this.expression = expression;
                this.replacement = replacement;
                this.numberFormat = numberFormat;

                if (expression != null)
                {
                    isVariable = false;
                    // Records each external variable's name and its start index inside the
                    // expression; the list stays null when there are none.
                    List<Operand> operands = new List<Operand>();
                    expression.GetOperands(operands);
                    foreach (Operand curOperand in operands)
                    {
                        if (curOperand is ExternalVariableOperand variableOperand)
                        {
                            isVariable = true;
                            if (variables == null)
                            {
                                variables = new List<CellVariable>();
                            }
                            variables.Add(new CellVariable
                            {
                                variableName = variableOperand.VariableName,
                                startIndex = variableOperand.VariableStartIndex
                            });
                        }
                    }

                    // Expressions with no external variable, such as {2*3}, are evaluated
                    // immediately and then treated as constant.
                    if (!isVariable)
                    {
                        UpdateVariableValue();
                    }
                }
                else
                {
                    isVariable = false;
                }
            }

            /// <summary>
            /// Formats the expression result. Floats use the cell format, or DEFAULT_FLOAT_FORMAT
            /// when there is none or it throws; ints use the cell format when one is given; lists
            /// and string-keyed dictionaries become JSON; anything else uses ToString. Callers only
            /// run this on cells that have an expression.
            /// </summary>
            public void UpdateVariableValue()
            {
                try
                {
                    object evalValue = expression.GetValue();
                    if (evalValue is float)
                    {
                        float number = (float)evalValue;
                        if (numberFormat != null)
                        {
                            try
                            {
                                value = number.ToString(numberFormat);
                            }
                            catch
                            {
                                value = number.ToString(DEFAULT_FLOAT_FORMAT);
                            }
                        }
                        else
                        {
                            value = number.ToString(DEFAULT_FLOAT_FORMAT);
                        }
                    }
                    else if (numberFormat != null && evalValue is int)
                    {
                        int number = (int)evalValue;
                        try
                        {
                            value = number.ToString(numberFormat);
                        }
                        catch
                        {
                            value = number.ToString();
                        }
                    }
                    else if (evalValue is List<object> || evalValue is Dictionary<string, object>)
                    {
                        // Publish as JSON instead of C# format
                        value = Json.Serialize(evalValue, false);
                    }
                    else
                    {
                        // Ints without a format also end up here. A null result throws at this
                        // call and lands in the catch, so the cell shows its fallback.
                        value = evalValue.ToString();
                    }
                }
                catch (System.Exception ex)
                {
                    if (ex is ParserException parserException)
                    {
                        // Shifts the error position by one, because the parsed text started after
                        // the '{' of fullToken, and fullToken is what gets reported.
                        ++parserException.ErrorIndex;
                    }

                    if (_exceptionDelegate != null)
                    {
                        _exceptionDelegate(fullToken, ex);
                    }
                    else
                    {
                        Debug.LogWarning(ex);
                    }

                    // Fallback display is the token's replacement part, else the raw token.
                    // Example: if {x|--} fails it shows "--", and if {x} fails it shows "{x}".
                    value = replacement ?? fullToken;
                }
            }
        }

        /// <summary>
        /// Name and start index of one external variable inside a cell's expression, as reported by
        /// its operand.
        /// </summary>
        public struct CellVariable
        {
            public string variableName;
            public int startIndex;
        }
    }
}
