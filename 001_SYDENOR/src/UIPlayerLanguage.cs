using SYDENOR;
using SYDENOR.Localization;
using SYDENOR.VTS;
using SYDENOR.VTS.PL;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIPlayerLanguage : MonoBehaviour
{
    [SerializeField]
    TMP_Text _copyrightLabelTMP;

    [SerializeField]
    TMP_Text _versionUpdateLabel;

    [SerializeField]
    Transform _languageSubgroup;

    [SerializeField]
    TMP_Text _languageKeyLabelTMP;

    public void Init()
    {
        LocalizationManager locManager = PersistentSingleton<LocalizationManager>.Instance;

        Dictionary<string, string> supportedLanguages = locManager.GetLanguages("APP");
        // The key label shows the language key, not its display name, both here and after a
        // selection.
        string currentLanguage = locManager.GetLanguage("APP");
        //show actually current language
        if (_languageKeyLabelTMP)
        {
            _languageKeyLabelTMP.text = currentLanguage;
        }

        var toggleGroup = _languageSubgroup.gameObject.GetComponent<ToggleGroup>();

        foreach (KeyValuePair<string, string> entry in supportedLanguages)
        {
            string lang = entry.Key;
            string lngName = entry.Value;
            // On WebGL builds the JP entry is left out unless the project requires the web CJK
            // font.
            if (AppInfos.WebGL && lang == "JP" && !PersistentSingleton<VTSPlayer>.Instance.Project.RequireWebCJKFont.Value)
                continue;
            string prefab = ("UIPlayerLanguageToggle");
            Toggle newLanguageTypeToggle = Prefabs.Instantiate<Toggle>(prefab);
            newLanguageTypeToggle.name = lngName;
            // isOn is set before the listener is attached, so the initial selection does not
            // rewrite PlayerPrefs.
            newLanguageTypeToggle.isOn = lang == currentLanguage;
            if (AppInfos.OpenXR)
            {
                newLanguageTypeToggle.GetComponentInChildren<TMP_Text>().text = lngName;
            }
            else
            {
                newLanguageTypeToggle.GetComponentInChildren<TMP_Text>().text = lngName;
            }
            _languageSubgroup.transform.AddChildNormalized(newLanguageTypeToggle);
            newLanguageTypeToggle.group = toggleGroup;
            toggleGroup.RegisterToggle(newLanguageTypeToggle);

            newLanguageTypeToggle.AddListenerIfOn(() =>
            {
                PlayerPrefs.SetString("VTS_LOCALIZATION", lang);
                locManager.SetLanguage("APP", lang);
                if (_languageKeyLabelTMP)
                {
                    _languageKeyLabelTMP.text = lang;
                }
                // Turns off every other active toggle in the group, on top of the ToggleGroup's
                // own handling.
                foreach (var toggle in newLanguageTypeToggle.group.ActiveToggles())
                {
                    if (toggle != newLanguageTypeToggle)
                    {
                        toggle.isOn = false;
                    }
                }
            });
        }

        if (_copyrightLabelTMP != null && _versionUpdateLabel != null)
        {
            locManager.ChangedLang += LanguageIsChanged;
        }
    }

    void LanguageIsChanged(object sender, string localType, string localKey)
    {
        UIUtils.DisplaySFCopyright(_copyrightLabelTMP);
        if (_versionUpdateLabel != null)
        {
            DisplayVersion(_versionUpdateLabel, VTSInfos.ShortVersion);
        }
    }

    void DisplayVersion(TMP_Text label, string version)
    {
        label.text = Loc.Format("AboutMenu_Version") + " " + version;
    }

    void OnDestroy()
    {
        if (_copyrightLabelTMP != null && _versionUpdateLabel != null)
        {
            // Exists is checked so teardown does not reach for a manager that is already gone.
            if (PersistentSingleton<LocalizationManager>.Exists)
            {
                PersistentSingleton<LocalizationManager>.Instance.ChangedLang -= LanguageIsChanged;
            }
        }
    }
}
