/*
 * Editor block holding a speaker ID and a list of slides bound to its saved parameters. It
 * registers each slide's text and image, and it reports the speaker as its voice-over reference.
 */
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class SlideshowBlock : TransitionBlock, IVoiceOverBlock
    {
        public StringData SpeakerID { get; private set; }
        public ObservableList<Slide> Slides { get; private set; }

        public const string RECAP_TITLE = "Recap_Title_Slideshow";

        public SlideshowBlock() : base("Slideshow")
        {
            EditableParamsInReviewer = true;
            Slides = new ObservableList<Slide>();
        }

        protected override void Init(DictionaryData parameters)
        {
            // SpeakerID lives in the block's Data, while the slides come from the parameters list
            // "s".
            SpeakerID = Data.GetOrCreate("sk", "SpeakerID", string.Empty);

            var slidesList = parameters.GetOrCreateList("s", "Slides");
            BindUtils.Bind(slidesList, Slides);

            // Guarantees that at least one slide exists after Init.
            if (Slides.Count == 0)
            {
                Slides.Add(Create<Slide>());
            }
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            foreach (var slide in Slides)
            {
                // Each slide's text is registered under the recap title key, with SpeakerID passed
                // along; the image is registered with a ratio of 1.
                refs.AddText(RECAP_TITLE, "Recap_Element_Value", slide.Text, SpeakerID);

                refs.AddMediaRef(slide.Image, 1f, null);
            }
        }

        public void GetVoiceOverID(RefsCollector refs)
        {
            refs.AddVoiceOverRef(SpeakerID);
        }
    }
}
