/*
 * Data object for one slideshow slide, holding media, text and display settings. The alignment and
 * background color are stored as ints and exposed through enum-casting properties.
 * GetBackgroundColor maps the stored color to a Unity Color.
 */
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class Slide : DataObject
    {
        public StringData Image { get; private set; }
        public TextModel Text { get; private set; }
        public FloatData Duration { get; private set; }

        public BoolData AutoScroll { get; private set; }

        public IntData TextAlignmentData { get; private set; }

        /// <summary>
        /// The cast has no range check, so a stored int outside EVerticalAlignment gives an enum
        /// value with no named member.
        /// </summary>
        public EVerticalAlignment TextAlignment
        {
            get => (EVerticalAlignment)TextAlignmentData.Value;
            set => TextAlignmentData.Value = (int)value;
        }

        public IntData BackgroundColorData { get; private set; }

        public EBackgroundColor BackgroundColor
        {
            get => (EBackgroundColor)BackgroundColorData.Value;
            set => BackgroundColorData.Value = (int)value;
        }

        protected override void Create(bool isNew)
        {
            Image = Data.GetOrCreate("Image", string.Empty);
            Text = TextModel.GetOrCreateTextModel(Data, "TextModel");
            // New slides default to bottom alignment, a black background, auto-scroll on and a
            // zero duration.
            TextAlignmentData = Data.GetOrCreate("Alignment", (int)EVerticalAlignment.Bottom);
            BackgroundColorData = Data.GetOrCreate("BackgroundColor", (int)EBackgroundColor.Black);
            AutoScroll = Data.GetOrCreate("AutoScroll", true);
            Duration = Data.GetOrCreate("Duration2", 0f);
        }

        /// <summary>
        /// Alpha maps to the fully transparent Color.clear. Any stored value outside the three
        /// members, for example 7, falls back to black.
        /// </summary>
        public Color GetBackgroundColor()
        {
            return BackgroundColor switch
            {
                EBackgroundColor.Black => Color.black,
                EBackgroundColor.White => Color.white,
                EBackgroundColor.Alpha => Color.clear,
                _ => Color.black
            };
        }

        public enum EBackgroundColor
        {
            Black,
            White,
            Alpha,
        }
    }
}
