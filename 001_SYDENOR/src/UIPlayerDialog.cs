/*
 * Dialog subclass whose Show methods load its own "Popups/UIPlayerDialog" prefab.
 */
namespace SYDENOR
{
    public class UIPlayerDialog : UIDialog
    {
        public static UIPlayerDialog Show(string messageKey) => ShowNotLoc<UIPlayerDialog>(Loc.Get(messageKey));
        public static UIPlayerDialog ShowMessage(string message) => ShowNotLoc<UIPlayerDialog>(message);
    }
}
