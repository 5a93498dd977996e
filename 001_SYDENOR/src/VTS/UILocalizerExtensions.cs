/*
 * Shortcuts that point a UILocalizer at an app localization key, a project text key or a
 * block-type label, all under the "APP" localization type; the block label has its newlines
 * removed.
 */
using SYDENOR.Localization;

namespace SYDENOR.VTS
{
    public static class UILocalizerExtensions
    {
        public static void SetReplacementKey(this UILocalizer localizer, string key)
        {
            localizer.SetReplacementTextGetter(() => Loc.Get(key), "APP");
        }
        public static void SetContentReplacementKey(this UILocalizer localizer, string key)
        {
            localizer.SetReplacementTextGetter(() => VTSEngine.GetProjectText(key), "APP");
        }
        public static void SetBlockTypeKey(this UILocalizer localizer, string blockType)
        {
            localizer.SetTextGetter(() => Loc.Get("Block_" + blockType).RemoveNewLines(), "APP");
        }
    }
}
