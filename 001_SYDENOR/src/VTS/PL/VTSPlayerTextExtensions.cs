/*
 * Extension methods that fill TMP_Text labels from TextModels. VariableTextBind with a TextModel
 * sends variable texts to the string overload while a ScenarioMain or UIProjectHomePage exists,
 * and otherwise falls back to LocalizedContentBind. The string overload sets plain text directly,
 * or attaches a UITextVariablesFormatter when the text contains variables. The OrLoc and OrHide
 * variants handle a label left empty by binding by localizing a key or by deactivating an object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL
{
    public static class VTSPlayerTextExtensions
    {
        public static void VariableTextBindOrLoc(this TMP_Text label, TextModel textModel, string localizationKeyIfEmpty)
        {
            VariableTextBind(label, textModel);
            // Checked after binding, so an empty result from either path first removes any
            // formatter on the label and then shows the localized key.
            if (label.text.Length == 0)
            {
                label.DestroyComponent<UITextVariablesFormatter>();
                label.Localize(localizationKeyIfEmpty);
            }
        }

        public static void VariableTextBindOrHide(this TMP_Text label, TextModel textModel, GameObject deactivateIfEmpty)
        {
            VariableTextBind(label, textModel);
            // An empty result removes the formatter, and the given object is deactivated only when
            // it is not null.
            if (label.text.Length == 0)
            {
                label.DestroyComponent<UITextVariablesFormatter>();
                if (deactivateIfEmpty != null)
                    deactivateIfEmpty.SetActive(false);
            }
        }

        /// <summary>
        /// A non-variable model only logs an error and then takes the localized branch. The else
        /// belongs to the second if, across the region markers.
        /// </summary>
        public static void VariableTextBind(this TMP_Text label, TextModel textModel, string textOverride = null)
        {
            #region Verify vars used only in scenarios
            if (!textModel.IsVariable)
            {
                Debug.LogError($"Trying to VariableTextBind a non-variable TextModel: {textModel.GetText().Value}");
            }
            if (textModel.IsVariable
                && (Singleton<ScenarioMain>.Exists || Singleton<UIProjectHomePage>.Exists))
            {
                // A non-null textOverride replaces the model's text but still goes through
                // variable formatting.
                VariableTextBind(label, textOverride ?? textModel.GetText().Value);
            }
            #endregion

            else
            {
                label.LocalizedContentBind(textModel);
            }
        }

        public static void VariableTextBind(this TMP_Text label, string text)
        {
            text = text.ToNonBreakingSpaces();

            var manager = PersistentSingleton<VTSPlayer>.Instance.TryGetVariablesManager();
            // Without a variables manager, the text is assigned as-is.
            if (manager == null)
            {
                label.text = text;
                return;
            }

            var formatted = new FormattedVariableText(text, manager, ScenarioMain.GetTextFormatExceptionDelegate());
            // Text without variables removes any formatter left from an earlier bind before
            // setting the plain text.
            if (!formatted.ContainsVariables)
            {
                label.DestroyComponent<UITextVariablesFormatter>();
                label.text = text;
                return;
            }

            // Reuses the label's formatter if one is present and hands it the parsed text.
            var formatter = label.GetOrAddComponent<UITextVariablesFormatter>();
            formatter.SetFormattedText(formatted);
        }

        public static void SetTextOrPlaceholder(this TMP_Text label, TextModel model, string placeholderKey)
        {
            string value = model?.GetText().Value;
            // A null model, or a null or empty text, shows Loc.Get(placeholderKey) instead.
            label.text = string.IsNullOrEmpty(value) ? Loc.Get(placeholderKey) : value;
        }

        public static void SetTextOrPlaceholder(this Selectable selectable, TextModel model, string placeholderKey)
        {
            // Uses the first TMP_Text that GetComponentInChildren returns for the selectable.
            var label = selectable.GetComponentInChildren<TMP_Text>();
            label.SetTextOrPlaceholder(model, placeholderKey);
        }
    }
}
