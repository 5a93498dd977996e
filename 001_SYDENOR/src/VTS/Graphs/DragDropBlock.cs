/*
 * Drag-and-drop exercise block. Init reads or creates its settings in the parameters and binds the
 * stored lists "g" and "wi" to the observable Groups and WrongItems through converters. These
 * converters build a DragDropGroup or DragDropItem from each stored entry and write back its Data.
 * Each group owns its items and a valid flag, while wrong items belong to no group. Reference
 * collection walks the texts, the background media and every group and item, sizing item media by
 * a ratio taken from the total item count. The flag and custom-variable getters gather the flag
 * names of groups, their items and the wrong items.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
    public class DragDropBlock : StatsBlock, IScoreBlock, ICustomVarSetterBlock, IFlagBlock, IScoredChoicesBlock, IVoiceOverBlock
    {
        public const int MAXGROUPS = 4;
        public const int MAXITEMS = 16;

        public IntData DisplayData { get; private set; }
        public EDragDropDisplay Display => (EDragDropDisplay)DisplayData.Value;
        public BoolData DisplayMode { get; private set; }
        public BoolData DisplayShape { get; private set; }
        public BoolData ReorderMode { get; private set; }
        public TextModel Instruction { get; private set; }
        public StringData VoiceOverID { get; private set; }
        public BackgroundMediaInfo BackgroundMedia { get; private set; }
        public BoolData EnableScore { get; private set; }
        public BoolData VisibleLocation { get; private set; }
        public BoolData ShowAnswers { get; private set; }
        public BoolData SingleOutput { get; private set; }
        public BoolData ScoreMode { get; private set; }

        public ListData GoodGeneralScores { get; private set; }
        public ListData WrongGeneralScores { get; private set; }

        public TextModel ValidateButtonText { get; private set; }
        public TextModel ContinueButtonText { get; private set; }

        public ObservableList<DragDropGroup> Groups { get; private set; }
        public BoolData WrongItemsExist { get; private set; }
        public ObservableList<DragDropItem> WrongItems { get; private set; }
        public BoolData RandomDisplay { get; private set; }


        public DragDropBlock() : base("DragDrop")
        {
            EditableParamsInReviewer = true;

            // The list binds in Init fill these same instances.
            Groups = new ObservableList<DragDropGroup>();
            WrongItems = new ObservableList<DragDropItem>();
        }


        protected override void Init(DictionaryData parameters)
        {
            base.Init(parameters);
            Instruction = TextModel.GetOrCreateTextModel(parameters, "c");

            // Voice-over id and background media are read from Data, not from parameters like the
            // settings below.
            VoiceOverID = Data.GetOrCreate("vo", string.Empty);

            BackgroundMedia = BackgroundMediaInfo.GetOrCreate(Data, "bm", "m", "ebb");

            DisplayData = parameters.GetOrCreate("dd", (int)EDragDropDisplay.LinkAndReorder);
            DisplayMode = parameters.GetOrCreate("dm", true);
            DisplayShape = parameters.GetOrCreate("s", true);
            ReorderMode = parameters.GetOrCreate("rm", false);
            EnableScore = parameters.GetOrCreate("es", true);
            // Defaults to false for a newly created block and to true for an existing block whose
            // data lacks "sm".
            ScoreMode = parameters.GetOrCreate("sm", !_isNew);
            VisibleLocation = parameters.GetOrCreate("vl", true);
            SingleOutput = parameters.GetOrCreate("o", false);
            WrongItemsExist = parameters.GetOrCreate("wie", false);
            RandomDisplay = parameters.GetOrCreate("r", true);
            ShowAnswers = parameters.GetOrCreate("sa", true);

            GoodGeneralScores = parameters.GetOrCreateList("ggs");
            CheckScoreList(GoodGeneralScores);

            WrongGeneralScores = parameters.GetOrCreateList("wgs");
            CheckScoreList(WrongGeneralScores);

            ValidateButtonText = TextModel.GetOrCreateTextModel(parameters,"vt");
            ContinueButtonText = TextModel.GetOrCreateTextModel(parameters, "ct");

            // Each stored group entry becomes a DragDropGroup with this block as parent; writing
            // back uses the group's Data.
            new ListDataConverterBind<DragDropGroup>(
                parameters.GetOrCreateList("g"),
                Groups
            ).SetConverters(
                (data) =>
                {
                    DragDropGroup group = new DragDropGroup(this);
                    group.Create(data);
                    return group;
                },
                (group) => group.Data
            );

            new ListDataConverterBind<DragDropItem>(
                parameters.GetOrCreateList("wi"),
                WrongItems
            ).SetConverters(
                (data) =>
                {
                    DragDropItem item = new DragDropItem();
                    item.Create(data);
                    return item;
                },
                (item) => item.Data
            );

            // A block with no groups gets one default group holding a single item, so Groups is
            // never empty after Init.
            if (Groups.Count == 0)
            {
                DragDropGroup group = new DragDropGroup(this);
                group.Create(null);

                group.AddFirstItem();
                Groups.Add(group);
            }
        }


        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
            AddConnector(EBlockConnectorType.Output);
        }


        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            refs.AddText(Instruction, VoiceOverID);
            refs.AddMediaRef(BackgroundMedia.MediaReference);
            refs.AddText(ValidateButtonText);
            refs.AddText(ContinueButtonText);

            // Computed once, so every group and wrong item reports media with the same size ratio.
            float itemMediaScreenRatio = CalculateItemsMediaScreenRatio();
            foreach (DragDropGroup group in Groups)
            {
                group.OnGetRefs(refs, itemMediaScreenRatio);
            }
            if (WrongItems != null)
            {
                foreach (DragDropItem wrongItem in WrongItems)
                {
                    wrongItem.OnGetRefs(refs, itemMediaScreenRatio);
                }
            }
        }


        /// <summary>
        /// Maps the total count of grouped items plus wrong items to a media size fraction. One
        /// item gives 0.5 × 1.42 = 0.71, two to four give 0.37, five to nine give 0.22, and ten or
        /// more give 0.17. With zero items, the first test fails and 0 &lt;= 4 returns 0.37.
        /// </summary>
        private float CalculateItemsMediaScreenRatio()
        {
            int totalItemsCount = 0;
            foreach (DragDropGroup group in Groups)
            {
                totalItemsCount += group.Items.Count;
            }
            if (WrongItems != null)
            {
                totalItemsCount += WrongItems.Count;
            }

            if (totalItemsCount == 1)
            {
                return (0.5f * 1.42f);
            }
            if (totalItemsCount <= 4)
            {
                return 0.37f;
            }
            if (totalItemsCount <= 9)
            {
                return 0.22f;
            }
            return 0.17f;
        }


        /// <summary>
        /// Adds each group's valid flag, then its items' flags, and finally the wrong items' flags;
        /// empty names and duplicates are added as they are.
        /// </summary>
        public void GetFlags(List<StringData> flagList)
        {
            foreach (DragDropGroup group in Groups)
            {
                flagList.Add(group.ValidFlag);
                foreach (DragDropItem item in group.Items)
                {
                    flagList.Add(item.FlagName);
                }
            }
            foreach (DragDropItem item in WrongItems)
            {
                flagList.Add(item.FlagName);
            }
        }


        /// <summary>
        /// Same walk as GetFlags but adds string values to a set, so duplicate names collapse to
        /// one entry.
        /// </summary>
        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            foreach (DragDropGroup group in Groups)
            {
                variables.Add(group.ValidFlag.Value);
                foreach (DragDropItem item in group.Items)
                {
                    variables.Add(item.FlagName.Value);
                }
            }
            foreach (DragDropItem item in WrongItems)
            {
                variables.Add(item.FlagName.Value);
            }
        }


        public void GetScoreLists(List<ListData> list, bool usedOnly)
        {
            // When only used lists are wanted, a block with scoring disabled contributes nothing;
            // otherwise both lists are added even if they are empty.
            if (usedOnly && !EnableScore.Value) return;
            list.Add(GoodGeneralScores);
            list.Add(WrongGeneralScores);
        }


        public void GetVoiceOverID(RefsCollector refs)
        {
            refs.AddVoiceOverRef(VoiceOverID);
        }
    }
}
