using SYDENOR.VTS.Medias;

using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// Define a data model for a QA block
    /// </summary>
    public class QaBlock : StatsBlock, ICharacterBlock, IVoiceOverBlock, IScoreBlock, IScoredChoicesBlock, ICustomVarSetterBlock, IFlagBlock, IEmotionBlock
    {
        /// <summary>
        /// Recap key shared with QaCategory and QaReply, so all their texts land under one recap
        /// entry.
        /// </summary>
        public const string RECAP_TITLE = "Recap_Title_QA";

        /// <summary>
        /// Reference of the reply type
        /// </summary>
        public IntData ReplyTypeData { get; private set; }

        /// <summary>
        /// Reference of the reply type
        /// </summary>
        public EQaReplyType ReplyType
        {
            // A raw cast: a stored int outside EQaReplyType still converts without error.
            get { return (EQaReplyType)ReplyTypeData.Value; }
            set { ReplyTypeData.Value = (int)value; }
        }

        /// <summary>
        /// Minimum number of expected selections in a category
        /// </summary>
        public IntData MinSelection { get; private set; }

        /// <summary>
        /// Maximum number of expected selections in a category
        /// </summary>
        public IntData MaxSelection { get; private set; }

        /// <summary>
        /// Type of output
        /// </summary>
        public IntData OutputTypeData { get; private set; }

        /// <summary>
        /// Type of output
        /// </summary>
        public EQaOutputType OutputType
        {
            get { return (EQaOutputType)OutputTypeData.Value; }
        }

        /// <summary>
        /// Number of selected questions to be selected before output
        /// </summary>
        public IntData CountBeforeOutput { get; private set; }

        /// <summary>
        /// Specifies if selected items are shown with a different shadow
        /// </summary>
        public BoolData HideAlreadySelected { get; private set; }

        /// <summary>
        /// Specifies if the questions order are randomize
        /// </summary>
        public BoolData RandomDisplay { get; private set; }

        /// <summary>
        /// Specifies if the block has score
        /// </summary>
        public BoolData EnableScore { get; private set; }

        /// <summary>
        /// Specifies if the block can use player voice
        /// </summary>
        public BoolData EnablePlayerVoice { get; private set; }

        /// <summary>
        /// Optional title of the block
        /// </summary>
        public TextModel Title { get; private set; }

        /// <summary>
        /// Alternative voice of player.
        /// </summary>
        public StringData VoiceOverID { get; private set; }

        public enum ETemplate
        {
            Left,
            Right,
            TargetedInterlocutor,
            WholeClass,
            WholeScreen
        }

        public ETemplate Template { get { return (ETemplate)TemplateData.Value; } }

        /// <summary>
        /// Type of block template
        /// </summary>
        public IntData TemplateData { get; private set; }

        /// <summary>
        /// List of question/reply categories
        /// </summary>
        public ObservableList<QaCategory> ReplyCategories { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public QaBlock()
            : base("QA")
        {
            EditableParamsInReviewer = true;
            ReplyCategories = new ObservableList<QaCategory>();
        }

        /// <summary>
        /// Initialize this block with the given data
        /// </summary>
        /// <param name="parameters">Data Object containing indexed parameters</param>
        protected override void Init(DictionaryData parameters)
        {
            base.Init(parameters);

            // Each setting is read by its short key, with the long name given as a second key; new
            // blocks start with reply type 1, one minimum selection and a maximum of zero.
            ReplyTypeData = parameters.GetOrCreate("m", "ReplyType", 1);
            MinSelection = parameters.GetOrCreate("i", "MinSelection", 1);
            MaxSelection = parameters.GetOrCreate("x", "MaxSelection", 0);
            OutputTypeData = parameters.GetOrCreate("o", "OutputType", 1);
            CountBeforeOutput = parameters.GetOrCreate("b", "CountBeforeOutput", 1);
            HideAlreadySelected = parameters.GetOrCreate("h", "HideSelected", false);
            RandomDisplay = parameters.GetOrCreate("a", "Randomize", false);
            EnableScore = parameters.GetOrCreate("s", "EnableScore", true);
            EnablePlayerVoice = parameters.GetOrCreate("p", "EnablePlayerVoice", true);
            // Template 0 maps to ETemplate.Left.
            TemplateData = parameters.GetOrCreate("d", "Template", 0);

            Title = TextModel.GetOrCreateTextModel(parameters, "t", "Title");
            VoiceOverID = Data.GetOrCreate("qv", "VoiceOverID", string.Empty);

            // The converters build each category with this block as parent, so its replies can
            // share this block's ReplyTypeData.
            ListDataConverterBind<QaCategory> catBind = new ListDataConverterBind<QaCategory>(parameters.GetOrCreateList("c", "ReplyCategories"), ReplyCategories);
            catBind.SetConverters(
                    (d) =>
                    {
                        QaCategory cat = new QaCategory(this);
                        cat.Create(d);
                        return cat;
                    },
                    (category) => { return category.Data; });

            // Create a default category with default content
            if (ReplyCategories.Count == 0)
            {
                QaCategory category = new QaCategory(this);
                category.Create(null);
                ReplyCategories.Add(category);
            }
        }

        /// <summary>
        /// Init block connectors
        /// </summary>
        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        /// <summary>
        /// get Total reply count
        /// </summary>
        public int GetTotalReplyCount()
        {
            int count = 0;
            foreach (var cat in ReplyCategories)
            {
                count += cat.Replies.Count;
            }
            return count;
        }

        /// <summary>
        /// get category index
        /// </summary>
        /// <param name="item">What category to check for</param>
        /// <returns>Index</returns>
        public int GetCategoryIndex(QaCategory item)
        {
            // Returns the flat index of the category's first reply, the count of all replies
            // before it, or -1 if the category is absent.
            int count = 0;
            foreach (var cat in ReplyCategories)
            {
                if (cat == item)
                    return count;

                count += cat.Replies.Count;
            }
            return -1;
        }

        /// <summary>
        /// get reply index
        /// </summary>
        /// <param name="item">What reply to check for</param>
        /// <returns>Index</returns>
        public int GetReplyIndex(QaReply item)
        {
            // Flat index across all categories in order; for two categories holding 2 and 3
            // replies, the first reply of the second category is 2.
            int index = 0;
            foreach (var cat in ReplyCategories)
            {
                foreach (var reply in cat.Replies)
                {
                    if (reply == item)
                        return index;
                    ++index;
                }
            }
            return -1;
        }

        public List<QaReply> GetAllReplies()
        {
            List<QaReply> replies = new List<QaReply>();
            foreach (var cat in ReplyCategories)
                replies.AddRange(cat.Replies);
            return replies;
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            refs.AddText(RECAP_TITLE, "Recap_Element_Title", Title, VoiceOverID);

            foreach (var cat in ReplyCategories)
            {
                cat.OnGetRefs(refs, EnablePlayerVoice.Value);
            }
        }

        // ICharacterBlock implementation
        public void GetCharactersID(List<StringData> ids)
        {
            // Both speaker and target ids are added, including empty target ids and the "_Player_"
            // speaker.
            foreach (var cat in ReplyCategories)
                foreach (var rep in cat.Replies)
                {
                    ids.Add(rep.SpeakerID);
                    ids.Add(rep.TargetID);
                }
        }

        // IVoiceOverBlock implementation
        public void GetVoiceOverID(RefsCollector refs)
        {
            refs.AddVoiceOverRef(VoiceOverID);
        }

        // IEmotionBlock implementation
        public IEnumerable<CharacterEmotionInfo> GetCharactersEmotions()
        {
            foreach (var cat in ReplyCategories)
            {
                foreach (var reply in cat.Replies)
                {
                    // Two entries per reply, speaker first and then target, even when an id is
                    // empty.
                    yield return new CharacterEmotionInfo(reply.SpeakerID.Value, reply.SpeakerEmotionInfo);
                    yield return new CharacterEmotionInfo(reply.TargetID.Value, reply.TargetEmotionInfo);
                }
            }
        }

        /// <summary>
        /// Fill a list of all know possibles ListData about scores in all objects that could have score.
        /// </summary>
        /// <param name="list">[in/out] List of ListData of scores</param>
        /// <param name="usedOnly">Return ListData only if they are used</param>
        public void GetScoreLists(System.Collections.Generic.List<ListData> list, bool usedOnly)
        {
            // With usedOnly and scoring off nothing is added; otherwise there is one list per
            // reply, in category order.
            if (usedOnly && !EnableScore.Value)
                return;

            foreach (var cat in ReplyCategories)
            {
                foreach (var rep in cat.Replies)
                {
                    list.Add(rep.Scores);
                }
            }
        }

        /// <summary>
        /// Fill a list of StringData about all flags associated with the block.
        /// </summary>
        /// <param name="flagList">[in/out] List of StringData about all flags associated with the block</param>
        public void GetFlags(System.Collections.Generic.List<StringData> flagList)
        {
            foreach (var cat in ReplyCategories)
            {
                foreach (var rep in cat.Replies)
                {
                    flagList.Add(rep.SelectedFlag);
                }
            }
        }

        public void GetAssignedCustomVars(System.Collections.Generic.HashSet<string> variables)
        {
            foreach (var cat in ReplyCategories)
            {
                foreach (var rep in cat.Replies)
                {
                    variables.Add(rep.SelectedFlag.Value);
                }
            }
        }
    }

    public class QABlockInfo : BlockInfoContainer<QaBlock, VTS.PL.SP.GraphPlayer.PlayerQaBlock>
    {
    }
}
