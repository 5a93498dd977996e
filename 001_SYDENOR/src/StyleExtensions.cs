/*
 * Extension shortcuts that forward style changes from a Selectable to the UISelectableStyle
 * component on the same object.
 */
using SYDENOR.Localization;
using SYDENOR.UIStyle;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public static class StyleExtensions
    {
        public static void SetStyle(this Selectable selectable, string styleKey) {
            selectable.GetComponent<UISelectableStyle>().SetStyleKey(styleKey);
        }

        public static void SetPlayerStyle(this Selectable selectable) {
            var UISelectableStyle = selectable.GetComponent<UISelectableStyle>();
            // Prefixes the current key, so a key of "button" becomes "player_button"; calling it
            // twice gives "player_player_button".
            UISelectableStyle.SetStyleKey("player_"+ UISelectableStyle.StyleKey);
        }

        public static void SetContentStyle(this Selectable selectable, string styleKey) {
            selectable.GetComponent<UISelectableStyle>().SetContentStyleKey(styleKey);
        }

        public static void SetHoverStyle(this Selectable selectable, string styleKey) {
            // Only stores the hover content key; no refresh is triggered here.
            selectable.GetComponent<UISelectableStyle>().HoverContentStyle = styleKey;
        }
    }

}
