/*
 * Binds an input field or a text label to a TextModel's "Content" through LocalizedDataBind. The
 * label overload always binds two-way; the input field overload lets the caller choose, with
 * two-way as the default.
 */
using SYDENOR.Localization;
using TMPro;

namespace SYDENOR.VTS
{
    public static class UIContentLocalizationExtensions
    {
        public static UILocalizer LocalizedContentBind(this TMP_InputField target, TextModel textModelData, EBindType type = EBindType.TwoWay)
        {
            return target.LocalizedDataBind(textModelData, "Content", type);
        }

        public static UILocalizer LocalizedContentBind(this TMP_Text target, TextModel textModelData)
        {
            return target.LocalizedDataBind(textModelData, "Content", EBindType.TwoWay);
        }
    }
}
