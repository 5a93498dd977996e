/*
 * Binds TextMeshPro text and input fields to a TextModel through a UILocalizer, adding the needed
 * components on first use. The text getter is a closure that looks up the current language of the
 * given localization type each time it runs. So a later language change shows up whenever the
 * localizer reads the text again.
 */
using SYDENOR.Localization;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS
{
    public static class UILocalizationExtensions
    {
        public static void SetTextModel(this UILocalizer localizer, TextModel textModel, string localizationType)
        {
            // For the "APP" type the two GetText flags are passed as false, true; for any other
            // type they are passed as true, false.
            bool useParent = localizationType == "APP";
            localizer.StringDataGetter = () =>
                textModel.GetText(PersistentSingleton<LocalizationManager>.Instance.GetLocalization(localizationType).CurrentLanguage, !useParent, useParent);
            localizer.Set(null, localizationType);
        }

        public static UILocalizer LocalizedDataBind(this TMP_InputField target, TextModel textModelData, string localizationType, EBindType type = EBindType.TwoWay)
        {
            // Installs the carriage-return validator only when no validator is set, so an existing
            // one is kept.
            if (target.onValidateInput == null)
            {
                target.ValidateNoBackslashR();
            }
            return LocalizedInputFieldDataBind(target.gameObject, textModelData, localizationType, type);
        }
        static UILocalizer LocalizedInputFieldDataBind (GameObject target, TextModel textModelData, string localizationType, EBindType type)
        {
            // Flags the field's ObservableInput as bound to localized project content before the
            // localizer is attached.
            target.GetOrAddComponent<ObservableInput>().IsBoundToLocalizedProjectContent = true;

            UILocalizer localizer = target.GetComponent<UILocalizer>();
            if (localizer == null)
            {
                localizer = target.AddComponent<UILocalizer>();
            }
            localizer.SetTextModel(textModelData, localizationType);
            return localizer;
        }

        public static UILocalizer LocalizedDataBind(this TMP_Text target, TextModel textModelData, string localizationType, EBindType type = EBindType.TwoWay)
        {
            return LocalizedTextDataBind(target.gameObject, textModelData, localizationType, type);
        }
        static UILocalizer LocalizedTextDataBind(GameObject target, TextModel textModelData, string localizationType, EBindType type)
        {
            target.GetOrAddComponent<ObservableTMPText>();

            UILocalizer localizer = target.GetOrAddComponent<UILocalizer>();
            localizer.SetTextModel(textModelData, localizationType);
            return localizer;
        }
    }
}
