/*
 * Sets up the player start scene: it calls SetPlayerColor with null and re-applies the saved
 * language when VTSPlayerMulti has flagged a change. It adds the Paris360 prefab under OpenXR,
 * then shows the first page.
 */
using SYDENOR.VTS;
using UnityEngine;
using SYDENOR.Localization;
using SYDENOR.VTS.PLM.PageHome;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.Page;

namespace SYDENOR.VTS.PLM
{
    public class PlayerStartSceneInitialization : MonoBehaviour
    {
        public static bool LanguageChanged { get; set; }

        public void Start()
        {
            PersistentSingleton<VTSPlayer>.Instance.SetPlayerColor(null, false);

            //Localization
            if (LanguageChanged)
            {
                // The flag is cleared before use, so the language is re-applied once for each
                // flagged change.
                LanguageChanged = false;
                string lang = PlayerPrefs.GetString("VTS_LOCALIZATION", null);
                PersistentSingleton<LocalizationManager>.Instance.SetLanguage("APP"
                    , lang);
            }

            if (AppInfos.OpenXR)
                Prefabs.Instantiate("Paris360");

            //Show first page
            UIPageContainer.Instance.SwitchToThePage<UIPlayerFirstPage>();
        }
    }
}
