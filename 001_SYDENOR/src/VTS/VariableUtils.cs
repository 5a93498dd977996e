/*
 * Checks whether names can be used for custom variables, with localized error messages, and
 * converts runtime variable values to and from stored data. Media elements and badges are written
 * as strings: a fixed prefix followed by the media path or badge ID. On load, strings with these
 * prefixes are resolved back to media or badge objects.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.Medias;
using System;
using UnityEngine;

namespace SYDENOR.VTS
{
    public static class VariableUtils
    {
        /// <summary>
        /// Markers placed before stored media paths and badge IDs. If they change, values stored
        /// earlier load back as plain strings.
        /// </summary>
        const string MEDIA_PREFIX = "_media_TZ3sGJ9y:";
        const string BADGE_PREFIX = "_badge_FSBY3xtE:";

        /// <summary>
        /// Boolean counterpart of GetIdentifierError, with default variables always rejected.
        /// </summary>
        public static bool IsValidCustomIdentifier(string variableName, bool mustBeValidVarID)
        {
            return !IsDefaultVariable(variableName)
                && !ExpressionParser.IsBinaryOperatorIdentifier(variableName)
                && !ExpressionParser.IsConstantIdentifier(variableName)
                && (!mustBeValidVarID || ExpressionParser.IsValidIdentifier(variableName, out _, out _));
        }

        /// <summary>
        /// Returns an error message if the variableName is invalid or null if it is valid
        /// </summary>
        public static string GetIdentifierError(string variableName, bool mustBeValidVarID = true, bool acceptDefaultVars = false)
        {
            // The checks run in this order and the first match decides the message. A name that is
            // both a default variable and otherwise invalid reports the default-variable error.
            if (IsDefaultVariable(variableName) && !acceptDefaultVars)
            {
                return VTSUtils.FormattedText("VarError_InvalidVarName_DefaultVar", variableName);
            }
            if (ExpressionParser.IsBinaryOperatorIdentifier(variableName))
            {
                return VTSUtils.FormattedText("VarError_InvalidVarName_BinaryOp", variableName);
            }
            if (ExpressionParser.IsConstantIdentifier(variableName))
            {
                return VTSUtils.FormattedText("VarError_InvalidVarName_Const", variableName);
            }
            if (mustBeValidVarID && !ExpressionParser.IsValidIdentifier(variableName, out int errorIndex, out bool isStartingDigit))
            {
                // An empty name gets its own message rather than a character error, since there is
                // no character to show.
                if (variableName.Length == 0)
                {
                    return VTSUtils.FormattedText("VarError_InvalidVarName_Empty");
                }
                if (isStartingDigit)
                {
                    return VTSUtils.FormattedText("VarError_InvalidVarName_Digit", variableName);
                }
                // errorIndex from the parser points at the first offending character, which is
                // shown in the message.
                return VTSUtils.FormattedText("VarError_InvalidVarName_Char", variableName, variableName[errorIndex]);
            }
            return null;
        }

        /// <summary>
        /// Built-in variable names carry this prefix, which VTSVarDefinition adds to every
        /// definition name that lacks it.
        /// </summary>
        public static bool IsDefaultVariable(string name)
        {
            return name.StartsWith(VTSVarDefinition.PREFIX);
        }

        /// <summary>
        /// Whitespace-only expressions count as empty.
        /// </summary>
        public static bool IsNotEmpty(StringData expressionData)
        {
            return !string.IsNullOrEmpty(expressionData.Value.Trim());
        }

        public static AbstractData ConvertVariableToAbstractData(object value)
        {
            if (value is MediaElement media)
            {
                return new StringData(MEDIA_PREFIX + media.Path.Value);
            }
            else if (value is Badge badge)
            {
                return new StringData(BADGE_PREFIX + badge.ID.Value);
            }
            else
            {
                return DataFactory.CreateFromObject(value);
            }
        }

        /// <summary>
        /// A media path is resolved through MediaManager and a badge ID by searching
        /// project.Badges. Strings without either prefix, and all other values, are returned as
        /// read.
        /// </summary>
        public static object ConvertAbstractDataToVariable(AbstractData variableData, Project project)
        {
            object varData = variableData.GetValueAsObject();
            if (varData is string strValue)
            {
                if (strValue.StartsWith(MEDIA_PREFIX))
                {
                    string mediaPath = strValue.Substring(MEDIA_PREFIX.Length);
                    varData = PersistentSingleton<SYDENOR.VTS.Medias.MediaManager>.Instance.GetMediaByPath(mediaPath);
                }
                else if (strValue.StartsWith(BADGE_PREFIX))
                {
                    string badgeID = strValue.Substring(BADGE_PREFIX.Length);
                    varData = project.Badges.Find((b) => b.ID.Value == badgeID);
                }
            }
            return varData;
        }
    }
}
