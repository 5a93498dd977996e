/*
 * ScenerySlotsValue describes what one scenery slot shows: a media reference, video volume,
 * aspect, background color, play mode and whether to play when ready. Every setting is bound to
 * the object's Data dictionary. When it reports references, a slot id of 0 or more registers the
 * media for that slot. A negative id raises a warning instead.
 */
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS.Graphs
{
    public class ScenerySlotsValue : DataObject
    {
        public IntData SlotId { get; private set; }
        public StringData MediaReference { get; private set; }
        public FloatData VideoVolume { get; private set; }
        public IntEnumData<EAspect> Aspect { get; private set; }
        public IntEnumData<EBackgroundColor> BackgroundColor { get; private set; }
        public IntEnumData<EVideoPlayMode> VideoPlayMode { get; private set; }
        public BoolData PlayWhenReady { get; private set; }

        protected override void Create(bool isNew)
        {
            // The default id of -1 makes OnGetRefs warn until a real slot is chosen.
            SlotId = Data.GetOrCreate("id", "SlotId", -1); // negative for display an error for unset id
            MediaReference = Data.GetOrCreate("m", "MediaReference", string.Empty);
            VideoVolume = Data.GetOrCreate("v", 0.8f);
            Aspect = Data.GetOrCreateIntEnum("a", "Aspect", EAspect.NoChange);
            BackgroundColor = Data.GetOrCreateIntEnum("b", "BackgroundColor", EBackgroundColor.Alpha);
            var loopData = Data.TryGet<BoolData>("l");
            // The play mode defaults depend on the data. If "p" is absent and existing data has
            // "l" set to true, it starts as Loop. New objects, and data without a true "l", start
            // as WaitEnd.
            VideoPlayMode = Data.GetOrCreateIntEnum("p", loopData != null && loopData.Value && !isNew ? EVideoPlayMode.Loop : EVideoPlayMode.WaitEnd);
            PlayWhenReady = Data.GetOrCreate("r", true);
        }

        public void OnGetRefs(RefsCollector refs)
        {
            if (SlotId.Value >= 0)
            {
                refs.AddScenerySlotMediaRef(MediaReference, SlotId.Value); 
            }
            else
            {
                refs.AddSuggestion(ESuggestionType.Warning, SlotId, "ScenerySlotIDNotSet");
            }
        }
    }
}
