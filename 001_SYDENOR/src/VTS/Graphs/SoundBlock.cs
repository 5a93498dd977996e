/*
 * Editor block describing one sound reference plus playback settings such as volume, ambient mode,
 * fading, spatialization and a slot index. IsAmbient and IsOneShot are exact complements of the
 * Ambient flag.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class SoundBlock : TransitionBlock
    {
        public BoolData Ambient { get; private set; }
        public bool IsAmbient => Ambient.Value;
        public bool IsOneShot => !Ambient.Value;

        public BoolData WaitEnd { get; private set; }

        public BoolData Fade { get; private set; }

        public StringData Sound { get; private set; }
        public FloatData Volume { get; private set; }
        public BoolData Spatialized { get; private set; }

        public IntData SlotIndex { get; private set; }

        public SoundBlock() : base("Sound")
        {
        }

        protected override void Init(DictionaryData parameters)
        {
            // Defaults are WaitEnd on, Ambient off, Fade off and volume 0.8. Spatialized and
            // SlotIndex, which defaults to -1, are kept in Data rather than in the parameters.
            WaitEnd = parameters.GetOrCreate("w", "WaitEnd", true);
            Ambient = parameters.GetOrCreate("a", "Ambient", false);
            Fade = parameters.GetOrCreate("f", value: false);
            Sound = parameters.GetOrCreate("s", "Sound", string.Empty);
            Volume = parameters.GetOrCreate("v", "Volume", 0.8f);
            Spatialized = Data.GetOrCreate("sp", false);
            SlotIndex = Data.GetOrCreate("ms", -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            // Only the sound itself is registered as a media reference.
            refs.AddMediaRef(Sound);
        }
    }
}
