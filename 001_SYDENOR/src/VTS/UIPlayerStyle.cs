/*
 * On Awake, passes the style keys of the UIGraphicStyle on the same object through GetPlayerKey,
 * including the extra keys of selectable and toggle styles, then refreshes the style. It acts only
 * in the dedicated player app or when the player is in an experience scene.
 */
using SYDENOR.UIStyle;
using SYDENOR.VTS.PL;
using UnityEngine;
using static SYDENOR.VTS.VTSStyles;

namespace SYDENOR.VTS
{
    [RequireComponent(typeof(UIGraphicStyle))]
    public class UIPlayerStyle : MonoBehaviour
    {
        private void Awake()
        {
            // VTSPlayer.Instance is read only when the app is not the dedicated player.
            if (VTSInfos.App != EVTSApp.DedicatedPlayer && !VTSPlayer.Instance.IsInExperienceScene())
                return;

            UIGraphicStyle graph = GetComponent<UIGraphicStyle>();
            if(graph == null)
            {
                Utils.LogError("Missing UIGraphicStyle to work with this UIPlayerStyle.");
                return;
            }
                
            // Init runs before the keys are read and rewritten, and UpdateStyle runs after, so the
            // new keys take effect.
            graph.Init();

            graph.StyleKey = GetPlayerKey(graph.StyleKey);
            if(graph is UISelectableStyle style)
            {
                style.ContentStyleKey = GetPlayerKey(style.ContentStyleKey);
                style.HoverContentStyle = GetPlayerKey(style.HoverContentStyle);
                if(style is UIToggleStyle toggle)
                {
                    toggle.OnStyleKey = GetPlayerKey(toggle.OnStyleKey);
                    toggle.OnContentStyleKey = GetPlayerKey(toggle.OnContentStyleKey);
                }

            }
            graph.UpdateStyle();
        }
    }
}
