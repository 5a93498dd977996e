using System.Collections.Generic;


namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// Define a data model for a Pairing Block
    /// </summary>
    public class PairingBlock : StatsBlock, IScoreBlock, IFlagBlock, IScoredChoicesBlock, ICustomVarSetterBlock, IVoiceOverBlock
    {
        /// <summary>
        /// Instruction of the block
        /// </summary>
        public TextModel Instruction { get; private set; }

        /// <summary>
        /// Specifies that use several or only one HS voiceover
        /// </summary>
        public StringData VoiceOverID { get; private set; }

        /// <summary>
        /// Specifies that the block evaluate the player choice and return a score.
        /// </summary>
        public BoolData EnableScore { get; private set; }

        /// <summary>
        /// Specifies that the player must see the result of each step or not.
        /// </summary>
        public BoolData ShowAnswers { get; private set; }

        /// <summary>
        /// Define the list of score generated in case of success
        /// </summary>
        public ListData GoodGeneralScore { get; private set; }

        /// <summary>
        /// Define the list of score generated in case of failure
        /// </summary>
        public ListData WrongGeneralScore { get; private set; }

        /// <summary>
        /// Specifies that the block evaluate the player choice and return a score.
        /// </summary>
        public BoolData GlobalScore { get; private set; }

        /// <summary>
        /// Specifies if link must be displayed asshape or only color
        /// </summary>
        public BoolData DisplayShape { get; private set; }

        /// <summary>
        /// Determines if left or/and right part must be shuffle
        /// </summary>
        public IntEnumData<EPairingRandomMode> RandomMode { get; private set; }

        /// <summary>
        /// Specifies if answers are shuffle at first display or not
        /// </summary>
        public BoolData RandomDisplay { get; private set; }

        /// <summary>
        /// Background media
        /// </summary>
        public BackgroundMediaInfo BackgroundMedia { get; private set; }

        /// <summary>
        /// List of questions
        /// </summary>
        public ObservableList<PairingAnswer> Pairs { get; private set; }

        /// <summary>
        /// Specifies for which part traps must be added
        /// </summary>
        public BoolData TrapsLocation { get; private set; }

        /// <summary>
        /// List of traps
        /// </summary>
        public ObservableList<PairingAnswer> Traps { get; private set; }

        /// <summary>
        /// True when traps exist but would sit on a side that is not shuffled: traps on the left
        /// (TrapsLocation false) with only the right side shuffled, or traps on the right with only
        /// the left shuffled.
        /// </summary>
        public bool TrapLocationWarning
        {
            get
            {
                // Never true with no traps, whatever the location and random mode.
                return Traps.Count > 0
                    && ((!TrapsLocation.Value && RandomMode.Value == EPairingRandomMode.Right) || (TrapsLocation.Value && RandomMode.Value == EPairingRandomMode.Left));
            }
        }

        /// <summary>
        /// Recap content id
        /// </summary>
        public const string RECAP_CONTENT = "Recap_Content_Pairing";

        /// <summary>
        /// Maximum number of items
        /// </summary>
        public const int MAX_ITEMS_COUNT = 8;

        /// <summary>
        /// Constructor
        /// </summary>
        public PairingBlock()
            : base("Pairing")
        {
            // Lets this block's parameters be edited in the reviewer.
            EditableParamsInReviewer = true;
            Pairs = new ObservableList<PairingAnswer>();
            Traps = new ObservableList<PairingAnswer>();
        }

        /// <summary>
        /// Initialize this block with the given data
        /// </summary>
        /// <param name="parameters">Data Object containing indexed parameters</param>
        protected override void Init(DictionaryData parameters)
        {
            // Base initialisation runs first so that Data and the inherited stats fields are set
            // before the pairing fields read from them.
            base.Init(parameters);

            Instruction = TextModel.GetOrCreateTextModel(parameters, "c");
            // Read from the block's own Data rather than from parameters, so this key sits at a
            // different level than the other settings.
            VoiceOverID = Data.GetOrCreate("vo", string.Empty);
            EnableScore = parameters.GetOrCreate("es", true);
            ShowAnswers = parameters.GetOrCreate("sa", true);
            GoodGeneralScore = parameters.GetOrCreateList("ggs");
            // Each score list is checked right after it is fetched, before anything reads it.
            CheckScoreList(GoodGeneralScore);
            WrongGeneralScore = parameters.GetOrCreateList("wgs");
            CheckScoreList(WrongGeneralScore);
            GlobalScore = parameters.GetOrCreate("spa", false);
            DisplayShape = parameters.GetOrCreate("s", false);
            // A new block shuffles only the right side unless the stored data says otherwise.
            RandomMode = parameters.GetOrCreateIntEnum("r", EPairingRandomMode.Right);
            // Not persisted: a fresh value, always true, is created on each Init and never read
            // from parameters.
            RandomDisplay = new BoolData(true);
            BackgroundMedia = BackgroundMediaInfo.GetOrCreate(Data, "bm");

            // Binding first fills Pairs from the stored list, so the emptiness test below sees
            // loaded pairs.
            BindUtils.Bind<PairingAnswer>(parameters.GetOrCreateList("a"), Pairs);
            // A new or empty block gets two default pairs; OnGetRefs reads Pairs[0], so at least
            // one pair must exist by then.
            if (Pairs.Count == 0)
            {
                // Add 2 default pairs
                for (int i = 0; i < 2; ++i)
                {
                    PairingAnswer pair = new PairingAnswer();
                    pair.Create(null);
                    Pairs.Add(pair);
                }
            }

            // Defaults to true, which puts traps on the right; like the voiceover id it is stored
            // in Data, not in parameters.
            TrapsLocation = Data.GetOrCreate("wal", true);
            BindUtils.Bind<PairingAnswer>(parameters.GetOrCreateList("wa"), Traps);
        }

        /// <summary>
        /// Init block connectors
        /// </summary>
        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            // Connector order matters: the first output is taken on success and the second on
            // error.
            AddConnector(EBlockConnectorType.Output, -1); // Success
            AddConnector(EBlockConnectorType.Output, -1); // Error
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            // Media type of one side of a pair, looked up from its media reference.
            SYDENOR.VTS.Medias.EMediaType GetType(PairingAnswer.PairingItem item)
            {
                return SYDENOR.VTS.Medias.MediaManager.GetMediaType(item.Media.Value);
            }

            base.OnGetRefs(refs);

            refs.AddText(RECAP_CONTENT, "", Instruction, VoiceOverID);

            refs.AddMediaRef(BackgroundMedia.MediaReference);
            foreach (PairingAnswer answer in Pairs)
            {
                answer.OnGetRefs(refs);
            }

            foreach (PairingAnswer trap in Traps)
            {
                trap.OnTrapGetRefs(refs);
            }

            // Attaches the warning to TrapsLocation so it points at the setting to change.
            if (TrapLocationWarning)
            {
                refs.AddSuggestion(ESuggestionType.Warning, TrapsLocation, "TrapLocationWarning");
            }

            // The flag means the media types differ somewhere, which produces the shuffled media
            // type suggestion.
            bool shuffleLeft = false;
            // Assumes at least one pair; Init guarantees this only when the stored list is empty,
            // not when pairs are later removed.
            var expecteLeftMedia = GetType(Pairs[0].LeftPart);
            var expecteRightMedia = GetType(Pairs[0].RightPart);

            // Every pair must match the first pair's left and right media types; the first
            // mismatch is enough, so the loop stops there.
            for (int i = 1; i < Pairs.Count; ++i)
            {
                var answer = Pairs[i];
                if (expecteLeftMedia != GetType(answer.LeftPart) || expecteRightMedia != GetType(answer.RightPart))
                {
                    shuffleLeft = true;
                    break;
                }
            }

            // Traps are checked only when all pairs agree, since one mismatch already decides the
            // suggestion.
            if (!shuffleLeft)
            {
                // Traps on the right must match the right media type and traps on the left the
                // left type; either way only the trap's LeftPart is compared.
                var expectedMedia = TrapsLocation.Value ? expecteRightMedia : expecteLeftMedia;
                foreach (var answer in Traps)
                {
                    if (expectedMedia != GetType(answer.LeftPart))
                    {
                        shuffleLeft = true;
                        break;
                    }
                }
            }

            if (shuffleLeft)
            {
                refs.AddSuggestion(ESuggestionType.Suggestion, null, "Pairing_ShuffledMediaType");
            }
        }

        /// <summary>
        /// Fill a list of StringData about all flags associated with the block.
        /// </summary>
        /// <param name="flagList">[in/out] List of StringData about all flags associated with the block</param>
        public void GetFlags(List<StringData> flagList)
        {
            foreach (var answer in Pairs)
            {
                answer.GetFlags(flagList);
            }
        }

        /// <summary>
        /// Fill a list of all know possibles ListData about scores in all objects that could have score.
        /// </summary>
        /// <param name="list">[in/out] List of ListData of scores</param>
        /// <param name="usedOnly">Return ListData only if they are used</param>
        public void GetScoreLists(List<ListData> list, bool usedOnly)
        {
            // When usedOnly is set and scoring is off, no list is added; otherwise both general
            // lists are always added, good first.
            if (usedOnly && !EnableScore.Value)
                return;

            list.Add(this.GoodGeneralScore);
            list.Add(this.WrongGeneralScore);
        }

        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            // Flag names go into a set, so repeated names count once; an empty name is added like
            // any other.
            foreach (PairingAnswer answer in Pairs)
                variables.Add(answer.FlagName.Value);
        }

        public void GetVoiceOverID(RefsCollector refs)
        {
            refs.AddVoiceOverRef(VoiceOverID);
        }
    }

    public class PairingBlockInfo : BlockInfoContainer<PairingBlock, VTS.PL.SP.GraphPlayer.PlayerPairingBlock>
    {
    }
}
