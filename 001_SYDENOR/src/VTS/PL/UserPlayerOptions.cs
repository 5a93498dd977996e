/*
 * Holds the player's display and audio preferences as stored entries created in Create, each with
 * a default for a new set of options.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    public class UserPlayerOptions: DataObject
    {
        public StringData FontData { get; private set; }
        public FloatData Zoom { get; private set; }
        public BoolData EnableSubtitles { get; private set; }
        public StringData ColorThemeOverride { get; private set; }
        public BoolData EnableSound { get; private set; }
        public FloatData VoicesVolume { get; private set; }
        public FloatData EffectsVolume { get; private set; }
        public FloatData AmbientVolume { get; private set; }


        protected override void Create(bool isNew)
        {
            base.Create(isNew);

            FontData = Data.GetOrCreate("Font", "OpenSans");
            // A zoom of 0 makes UICanvasSizeAdapter use the full device reference height.
            Zoom = Data.GetOrCreate("Zoom", 0f);
            EnableSubtitles = Data.GetOrCreate("EnableSubtitles", true);
            ColorThemeOverride = Data.GetOrCreate("ColorTheme", "None");
            EnableSound = Data.GetOrCreate("EnableSound", true);
            // Stored keys differ from the property names here: effects are stored under
            // MediaSoundVolume and ambient under AmbientSound. All three volumes start at 1.
            VoicesVolume = Data.GetOrCreate("VoiceVolume", 1f);
            EffectsVolume = Data.GetOrCreate("MediaSoundVolume", 1f);
            AmbientVolume = Data.GetOrCreate("AmbientSound", 1f);
        }
    }

}
