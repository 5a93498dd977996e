/*
 * Evaluates scenario expressions attached to player blocks and turns their results into floats,
 * ints, strings, colours and booleans. When a result has the wrong type or sign, it reports a
 * localized variable error through ScenarioMain. Each reader first checks that an expression is
 * present and that ScenarioMain is available, calls ParseExpression with the block as sender, then
 * type-tests the returned object. The override methods write into a ref value only on success.
 * GetColor and the GetVariable overloads fall back to a caller-supplied value when nothing was
 * parsed, and IsConditionMet turns a condition into a pass or fail.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SYDENOR.VTS.VariableUtils;

namespace SYDENOR.VTS.PL.SP
{
    public static class PlayerVariableUtils
    {
        /// <summary>
        /// Leaves value untouched when there is no ScenarioMain or no expression. An int result is
        /// widened to float, so 3 becomes 3f. A null or non-numeric result reports a not-a-number
        /// error, and value keeps its previous content.
        /// </summary>
        public static void TryOverrideFloat(ref float value, GraphPlayer.PlayerBlock sender, StringData expressionData, string expression = null)
        {
            if (ScenarioMain.Exists && VariableUtils.IsNotEmpty(expressionData))
            {
                object result = ScenarioMain.Instance.ParseExpression(sender, expressionData, expression);

                if (result != null)
                {
                    if (result is float floatResult)
                    {
                        value = floatResult;
                    }
                    else if (result is int intResult)
                    {
                        value = intResult;
                    }
                    else
                        NotANumberError(sender, expressionData);
                }
                else
                    NotANumberError(sender, expressionData);
            }
        }

        /// <summary>
        /// Any non-null result is accepted through ToString, so a number 2.5 becomes its text form.
        /// A null result leaves value unchanged and, unlike the float version, reports no error.
        /// </summary>
        public static void TryOverrideString(ref string value, GraphPlayer.PlayerBlock sender, StringData expressionData, string expression = null)
        {
            if (ScenarioMain.Exists && VariableUtils.IsNotEmpty(expressionData))
            {
                var result = ScenarioMain.Instance.ParseExpression(sender, expressionData, expression);

                if (result != null)
                    value = result.ToString();
            }
        }

        public static void NotANumberError(GraphPlayer.PlayerBlock sender, StringData expressionData)
        {
            ScenarioMain.Instance.AddLocalizedVarError(sender, expressionData, "VarError_NotANumber");
        }

        /// <summary>
        /// Only a string result is tried as a hex colour. A non-string result or a conversion
        /// exception reports the error, and then the colour from colorData is used, as it is when
        /// no expression is given. Color.clear is only a starting value: both paths replace it.
        /// </summary>
        public static Color GetColor(GraphPlayer.PlayerBlock sender, StringData colorData, StringData expressionData, string expression = null)
        {
            Color color = Color.clear;
            bool success = false;

            if (ScenarioMain.Exists && VariableUtils.IsNotEmpty(expressionData))
            {
                if (ScenarioMain.Instance.ParseExpression(sender, expressionData, expression) is string strResult)
                {
                    try
                    {
                        color = strResult.HexaToColor();
                        success = true;
                    }
                    catch
                    {
                        NotHexaDecimalError(sender, expressionData);
                    }
                }
                else
                    NotHexaDecimalError(sender, expressionData);
            }

            // If the variable wasn't used / couldn't be parsed.
            if (!success)
                color = colorData.Value.HexaToColor();

            return color;
        }

        public static void NotHexaDecimalError(GraphPlayer.PlayerBlock sender, StringData expressionData)
        {
            ScenarioMain.Instance.AddLocalizedVarError(sender, expressionData, "VarError_NotHexaColor");
        }

        /// <summary>
        /// A missing condition returns resultIfConditionIsEmpty, so by default an unset condition
        /// passes. Otherwise only a bool result counts: any other result, including null, reports a
        /// not-a-flag error and yields false. Without a ScenarioMain, a non-empty condition is also
        /// false.
        /// </summary>
        public static bool IsConditionMet(this GraphPlayer.PlayerBlock sender, StringData conditionData, bool resultIfConditionIsEmpty = true)
        {
            if (!VariableUtils.IsNotEmpty(conditionData))
                return resultIfConditionIsEmpty;

            if (ScenarioMain.Exists)
            {
                object result = ScenarioMain.Instance.ParseExpression(sender, conditionData, null);

                if (result != null && result is bool)
                {
                    return (bool)result;
                }
                else
                    NotAFlagError(sender, conditionData);
            }

            return false;
        }

        /// <summary>
        /// A condition of the scenario itself, outside any block (a scenery media slot's): the same
        /// rules, errors reported without a block.
        /// </summary>
        public static bool IsConditionMet(this ScenarioMain sender, string condition, bool resultIfConditionIsEmpty = true)
        {
            // The cast selects the PlayerBlock overload rather than calling this one again.
            return IsConditionMet((GraphPlayer.PlayerBlock)null, new StringData(condition), resultIfConditionIsEmpty);
        }

        public static void NotAFlagError(GraphPlayer.PlayerBlock sender, StringData expressionData)
        {
            ScenarioMain.Instance.AddLocalizedVarError(sender, expressionData, "VarError_NotAFlag");
        }


        /// <summary>
        /// Returns the parsed value whenever the out overload reports true, which includes results
        /// that raised an error and were set to 0. nonVariableValue is used only when the
        /// expression is empty, ScenarioMain is missing or parsing gave null.
        /// </summary>
        public static float GetVariableFloat(GraphPlayer.PlayerBlock sender, float nonVariableValue, StringData variableValue, ENumberSign sign = ENumberSign.All)
        {
            if (GetVariableFloat(out float value, sender, variableValue, sign))
                return value;
            else
                return nonVariableValue;
        }

        public static bool GetVariableFloat(out float value, GraphPlayer.PlayerBlock sender, StringData variableValue, ENumberSign sign = ENumberSign.All)
        {
            value = 0;

            if (!variableValue.HasNonEmptyValue)
                return false;

            ScenarioMain sim = ScenarioMain.Instance;
            // Enforces the sign: Positive rejects values below 0 but accepts 0, StrictlyPositive
            // also rejects 0, and the negative variants mirror this. For example, with
            // StrictlyPositive an expression of 0 reports the positive-decimal error and returns
            // 0. Any other sign, such as the default All, passes every value.
            float SetValueFromVariable(float expression)
            {
                if ((sign == ENumberSign.Positive && expression < 0)
                    || (sign == ENumberSign.StrictlyPositive && expression <= 0))
                {
                    sim.AddLocalizedVarError(sender, variableValue, "Player_VariablePositiveDecimal_InvalidValue");
                    return 0;
                }
                else if ((sign == ENumberSign.Negative && expression > 0)
                    || (sign == ENumberSign.StrictlyNegative && expression >= 0))
                {
                    sim.AddLocalizedVarError(sender, variableValue, "Player_VariableNegativeDecimal_InvalidValue");
                    return 0;
                }
                else
                    return expression;
            }

            // sim is read before this check because the local function above captures it, and that
            // function only runs after the check.
            if (sim == null)
                return false;

            object parsed = sim.ParseExpression(sender, variableValue, null);

            if (parsed == null)
                return false;

            // Both int and float results go through the float sign check. Any other type reports a
            // cast error and leaves value at 0, yet the method still returns true.
            if (parsed is int i)
            {
                value = SetValueFromVariable(i);
            }
            else if (parsed is float f)
            {
                value = SetValueFromVariable(f);
            }
            else
            {
                sim.AddLocalizedVarError(sender, variableValue, "Player_VariableDecimal_InvalidCast");
            }

            return true;
        }

        public static int GetVariableInt(GraphPlayer.PlayerBlock sender, int nonVariableValue, StringData variableValue, ENumberSign sign = ENumberSign.All)
        {
            if (GetVariableInt(out int value, sender, variableValue, sign))
                return value;
            else
                return nonVariableValue;
        }

        /// <summary>
        /// Same flow as the float reader, but only an int result is accepted: a float such as 2.5
        /// reports the integer cast error, and the out value stays 0.
        /// </summary>
        public static bool GetVariableInt(out int value, GraphPlayer.PlayerBlock sender, StringData variableValue, ENumberSign sign = ENumberSign.All)
        {
            value = 0;

            if (!variableValue.HasNonEmptyValue)
                return false;

            ScenarioMain sim = ScenarioMain.Instance;

            // Example: with Negative, 0 passes, while 4 reports the negative-integer error and
            // yields 0. With StrictlyNegative, 0 is rejected too.
            int SetValueFromVariable(int expression)
            {
                if ((sign == ENumberSign.Positive && expression < 0)
                    || (sign == ENumberSign.StrictlyPositive && expression <= 0))
                {
                    sim.AddLocalizedVarError(sender, variableValue, "Player_VariablePositiveInteger_InvalidValue");
                    return 0;
                }
                else if ((sign == ENumberSign.Negative && expression > 0)
                    || (sign == ENumberSign.StrictlyNegative && expression >= 0))
                {
                    sim.AddLocalizedVarError(sender, variableValue, "Player_VariableNegativeInteger_InvalidValue");
                    return 0;
                }
                else
                    return expression;
            }

            if (sim == null)
                return false;

            object parsed = sim.ParseExpression(sender, variableValue, null);

            if (parsed == null)
                return false;

            if (parsed is int intVal)
            {
                value = SetValueFromVariable(intVal);
            }
            else
            {
                sim.AddLocalizedVarError(sender, variableValue, "Player_VariableInteger_InvalidCast");
            }

            return true;
        }

        /// <summary>
        /// Only a string result is copied; a number or bool reports the text cast error and value
        /// stays empty. The return is true for any non-null result, so callers can tell that an
        /// expression was evaluated.
        /// </summary>
        public static bool GetVariableText(out string value, GraphPlayer.PlayerBlock sender, StringData variableValue)
        {
            value = string.Empty;

            if (!variableValue.HasNonEmptyValue)
                return false;

            ScenarioMain sim = ScenarioMain.Instance;

            if (sim == null)
                return false;

            object parsed = sim.ParseExpression(sender, variableValue, null);

            if (parsed == null)
                return false;

            string textVal = parsed as string;
            if (textVal != null)
            {
                value = textVal;
            }
            else
            {
                sim.AddLocalizedVarError(sender, variableValue, "Player_VariableText_InvalidCast");
            }

            return true;
        }
    }
}
