/*
 * A popup that hosts a multi-menu. On init it initializes the embedded menu, and it switches the
 * background to the opaque style when neither a scenario nor the project home page exists.
 */
using SYDENOR.UIStyle;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.SP;
using UnityEngine;

namespace SYDENOR.VTS.PLM.Menu
{
    public class UIPlayerMultiMenuPopup : UIPopup
    {
        [SerializeField]
        private UIGraphicStyle _backgroundStyle;

        [SerializeField]
        private UIPlayerMultiMenu _content;

        protected override void OnInit()
        {
            _content.Init();

            if (!ScenarioMain.Exists && !UIProjectHomePage.Exists)
            {
                _backgroundStyle.SetStyleKey("background_opaque");
            }
        }
    }
}
