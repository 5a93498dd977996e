/*
 * Editor block for a true/false item with content text, optional media and voice-over, a score
 * list and a comment per answer, and display flags. It has one input and two outputs. It registers
 * its texts and media as references and exposes both score lists and the voice-over key.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class TrueFalseBlock : StatsBlock, IScoreBlock, IVoiceOverBlock
    {
        public TextModel Content { get; private set; }
        public StringData VoiceOverID { get; private set; }
        public StringData Media { get; private set; }
        public ListData TrueScoresList { get; private set; }
        public ListData FalseScoresList { get; private set; }
        public TextModel TrueComment { get; private set; }
        public TextModel FalseComment { get; private set; }
        public BoolData ShowAnswers { get; private set; }
        public BoolData SingleOutput { get; private set; }
        public BoolData AllowZoom { get; private set; }

        public TrueFalseBlock() : base("TrueFalse")
        {
            EditableParamsInReviewer = true;
        }

        protected override void Init(DictionaryData parameters)
        {
            base.Init(parameters);

            Content = TextModel.GetOrCreateTextModel(parameters, "c");
            VoiceOverID = parameters.GetOrCreate("k", string.Empty);
            Media = parameters.GetOrCreate("m", string.Empty);
            TrueScoresList = parameters.GetOrCreateList("ts");
            CheckScoreList(TrueScoresList);
            FalseScoresList = parameters.GetOrCreateList("fs");
            CheckScoreList(FalseScoresList);
            TrueComment = TextModel.GetOrCreateTextModel(parameters, "tc");
            FalseComment = TextModel.GetOrCreateTextModel(parameters, "fc");
            // Stored defaults are ShowAnswers on and SingleOutput off; AllowZoom defaults to on
            // when its key is missing.
            ShowAnswers = parameters.GetOrCreate("a", true);
            SingleOutput = parameters.GetOrCreate("o", value: false);
            AllowZoom = parameters.GetOrCreate("z", true);

            // Only a newly created block is switched to AllowZoom off; a loaded block without the
            // key keeps the true default.
            if (_isNew)
            {
                // Enable "keep the image to the right size" mode and reduce margins with the new default value, while preserving the old images previously added in block. 
                AllowZoom.Value = false;
            }
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            // The content text is registered with its voice-over key, and the two comments are
            // registered without one.
            refs.AddText(Content, VoiceOverID);
            refs.AddText(TrueComment);
            refs.AddText(FalseComment);

            // The media ratio follows AllowZoom: IMAGE_ZOOM_SCREEN_RATIO when zoom is on, 0.4
            // otherwise.
            refs.AddMediaRef(Media, AllowZoom.Value ? IMAGE_ZOOM_SCREEN_RATIO : 0.4f, null);
        }

        /// <summary>
        /// Appends the true list, then the false list; usedOnly is not consulted here.
        /// </summary>
        public void GetScoreLists(System.Collections.Generic.List<ListData> list, bool usedOnly)
        {
            list.Add(TrueScoresList);
            list.Add(FalseScoresList);
        }

        public void GetVoiceOverID(RefsCollector refs)
        {
            refs.AddVoiceOverRef(VoiceOverID);
        }
    }
}
