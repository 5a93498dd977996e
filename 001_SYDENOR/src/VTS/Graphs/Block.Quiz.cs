/*
 * QuizBlock holds the editor-side settings of a quiz step. Init binds each setting to an entry of
 * the block's parameter dictionary and creates any entry that is missing with a default. Mode
 * selects which state a run records. Reorder mode records one order variable scored through
 * GoodOrderScores and WrongOrderScores. The other modes record one flag and one score list per
 * choice. OnGetRefs, GetScoreLists, GetFlags and GetAssignedCustomVars all follow that same split.
 * SetGridCellsDimensions and GetCellSize size a Unity GridLayoutGroup from the widest choice
 * media, and QuizBlockInfo ties the block to PlayerQuizBlock.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class QuizBlock : StatsBlock, IScoreBlock, ICustomVarSetterBlock, IFlagBlock, IScoredChoicesBlock, IVoiceOverBlock
    {
        // Data Objects
        public IntData DisplayData { get; private set; }
        public EQuizDisplay Display
        {
            // The stored int is cast without a range check, so any int in the data comes back as
            // an EQuizDisplay value.
            get => (EQuizDisplay)DisplayData.Value;
            set => DisplayData.Value = (int)value;
        }
        public IntData ModeData { get; private set; }
        public EQuizMode Mode
        {
            get => (EQuizMode)ModeData.Value;
            set => ModeData.Value = (int)value;
        }

        public BoolData EnableScore { get; private set; }
        public BoolData ShowAnswers { get; private set; }
        public BoolData SingleOutput { get; private set; }
        public BoolData RandomDisplay { get; private set; }
        public BoolData HideAlreadySelected { get; private set; }
        public BoolData ShowNumbers { get; private set; }
        public BoolData OverrideColors { get; private set; }
        public StringData MainColor { get; private set; }
        public StringData MainContentColor { get; private set; }

        public TextModel Title { get; private set; }
        public TextModel Question { get; private set; }
        public StringData QuestionSpeakerID { get; private set; }
        public StringData Media { get; private set; }

        public TextModel ValidateButtonText { get; private set; }
        public TextModel ContinueButtonText { get; private set; }

        public TextModel GoodComment { get; private set; }
        public StringData GoodCommentSpeakerID { get; private set; }
        public TextModel WrongComment { get; private set; }
        public StringData WrongCommentSpeakerID{ get; private set; }

        public ListData GoodOrderScores { get; private set; }
        public ListData WrongOrderScores { get; private set; }

        // Reorder-mode var
        public StringData OrderVariableName { get; private set; }

        // Grid-mode vars
        public BoolData AutoGridLayout { get; private set; }
        public IntData GridColumnCount { get; private set; }

        public BoolData AllowZoom { get; private set; }

        public ObservableList<QuizChoice> Choices { get; private set; }

        // Helpers
        public bool GridDisplay => Display == EQuizDisplay.Grid || Display == EQuizDisplay.GridWithText;
        public bool ReorderMode => Mode == EQuizMode.Reorder;

        // Variant
        public override int Variant => ModeData.Value;

        /// <summary>
        /// Choices exists before Init runs so that Init can bind the stored "l" list into it.
        /// </summary>
        public QuizBlock() : base("Quiz")
        {
            EditableParamsInReviewer = true;
            Choices = new ObservableList<QuizChoice>();
        }

        protected override void Init(DictionaryData parameters)
        {
            // The base class sets up its own parameters first.
            base.Init(parameters);

            // Display
            DisplayData = parameters.GetOrCreate("d", "Display", (int)EQuizDisplay.List);

            // Mode
            ModeData = parameters.GetOrCreateWithInitValue("mo", "Mode", (int)EQuizMode.MultipleChoice, _defaultConfig);

            // Other parameters
            EnableScore = parameters.GetOrCreate("e", "EnableScore", true);
            ShowAnswers = parameters.GetOrCreate("a", "ShowAnswers", false);
            SingleOutput = parameters.GetOrCreate("o", "SingleOutput", false);
            RandomDisplay = parameters.GetOrCreate("r", "RandomDisplay", true);
            HideAlreadySelected = parameters.GetOrCreate("h", "HideSelected", false);
            ShowNumbers = parameters.GetOrCreate("n", "ShowNumbers", true);
            OverrideColors = parameters.GetOrCreate("oc", "OverrideColors", false);
            MainColor = parameters.GetOrCreate("c", "MainColor", "#E87016");
            MainContentColor = parameters.GetOrCreate("cc", "MainContentColor", "#FFFFFF");

            // Texts & Media
            Title = TextModel.GetOrCreateTextModel(parameters, "t", "Title");
            Question = TextModel.GetOrCreateTextModel(parameters, "q", "Question");
            QuestionSpeakerID = parameters.GetOrCreate("qk", "QuestionSpeakerID", string.Empty);
            Media = parameters.GetOrCreate("m", "Media", string.Empty);

            ValidateButtonText = TextModel.GetOrCreateTextModel(parameters, "vt");
            ContinueButtonText = TextModel.GetOrCreateTextModel(parameters, "ct");

            GoodComment = TextModel.GetOrCreateTextModel(parameters, "gc", "GoodComment");
            GoodCommentSpeakerID = parameters.GetOrCreate("gk", "GoodCommentSpeakerID", string.Empty);
            WrongComment = TextModel.GetOrCreateTextModel(parameters, "wc", "WrongComment");
            WrongCommentSpeakerID = parameters.GetOrCreate("wk", "WrongCommentSpeakerID", string.Empty);

            // Scores
            GoodOrderScores = parameters.GetOrCreateList("gs", "GoodOrderScores");
            CheckScoreList(GoodOrderScores);
            WrongOrderScores = parameters.GetOrCreateList("ws", "WrongOrderScores");
            CheckScoreList(WrongOrderScores);
            OrderVariableName = parameters.GetOrCreate("ov", string.Empty);

            // Grid-mode parameters
            AutoGridLayout = parameters.GetOrCreate("ag", "AutoGridLayout", true);
            GridColumnCount = parameters.GetOrCreate("gcc", "GridColumnCount", 2);

            // Zoom on media  && Choices
            AllowZoom = parameters.GetOrCreate("z", "AllowZoom", true);

            // The default true applies only to existing data that lacks the entry. A block created
            // now starts with zoom off.
            if (_isNew)
                AllowZoom.Value = false;

            // Choices & Choices' media
            BindUtils.Bind(parameters.GetOrCreateList("l", "Choices"), Choices);
            // Each quiz starts with at least two blank choices. Stored data that already holds
            // choices is left as it is.
            if (Choices.Count == 0)
            {
                Choices.Add(DataObject.Create<QuizChoice>(null));
                Choices.Add(DataObject.Create<QuizChoice>(null));
            }
        }

        protected sealed override void InitConnectors()
        {
            // One input and two outputs.
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
            AddConnector(EBlockConnectorType.Output);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            refs.AddText(RECAP_TITLE, "Recap_Element_Title", Title);
            refs.AddText(RECAP_TITLE, "Recap_Element_Question", Question, QuestionSpeakerID);
            // The question media uses the zoom ratio when zoom is allowed and 0.4 otherwise.
            refs.AddMediaRef(Media, AllowZoom.Value ? IMAGE_ZOOM_SCREEN_RATIO : 0.4f);
            refs.AddText(ValidateButtonText);
            // The continue-button text is reported only when ShouldShowContinueButton says the
            // button appears.
            if (ShouldShowContinueButton())
            {
                refs.AddText(ContinueButtonText);
            }
            refs.AddText(RECAP_TITLE, RECAP_GOOD_COMMENT, GoodComment, GoodCommentSpeakerID);
            refs.AddText(RECAP_TITLE, RECAP_WRONG_COMMENT, WrongComment, WrongCommentSpeakerID);

            float choicesScreenRatio = AllowZoom.Value ? IMAGE_ZOOM_SCREEN_RATIO : CalculateChoicesMediaScreenRatio();
            foreach (var choice in Choices)
            {
                refs.AddText(RECAP_TITLE, "Recap_Element_Answer", choice.Text);

                // In List display choice media is never reported. Only grid displays add it.
                if (Display != EQuizDisplay.List)
                {
                    refs.AddMediaRef(choice.Media, choicesScreenRatio);
                }
            }

            // Reorder mode sets just OrderVariableName. Every other mode sets each choice's
            // SelectedFlag. Choice conditions are searched in both cases.
            if (Mode == EQuizMode.Reorder)
            {
                refs.AddVariable_Set(OrderVariableName);
                foreach (var choice in Choices)
                    refs.SearchVariableRefsInExpression(choice.Condition);
            }
            else
            {
                foreach (var choice in Choices)
                {
                    refs.SearchVariableRefsInExpression(choice.Condition);
                    refs.AddVariable_Set(choice.SelectedFlag);
                }
            }
        }

        /// <summary>
        /// The ratio shrinks as the grid holds more choices that have no condition. For example, a
        /// grid with 12 such choices gets 0.14, one with 9 gets 0.2 and one with 16 gets 0.1. When
        /// already-selected choices are hidden the ratio stays 0.2 whatever the count.
        /// </summary>
        private float CalculateChoicesMediaScreenRatio()
        {
            if (AllowZoom.Value) return 1f;
            if (!GridDisplay) return 0.071f;
            if (HideAlreadySelected.Value) return 0.2f;

            int count = 0;
            foreach (var choice in Choices)
            {
                // Only choices whose Condition.HasValue is false are counted.
                if (!choice.Condition.HasValue)
                    ++count;
            }

            if (count <= 9) return 0.2f;
            if (count <= 15) return 0.14f;

            return 0.1f;
        }

        /// <summary>
        /// The lists are appended to the caller's list, which is never cleared. With usedOnly false
        /// every list is added whatever the mode or score setting. With usedOnly true, a disabled
        /// score adds nothing, Reorder mode adds the two order lists, and other modes add each
        /// choice's list.
        /// </summary>
        public void GetScoreLists(List<ListData> list, bool usedOnly)
        {
            if (usedOnly)
            {
                if (!EnableScore.Value) return;

                if (ReorderMode)
                {
                    list.Add(GoodOrderScores);
                    list.Add(WrongOrderScores);
                    return;
                }
                else
                {
                    foreach (var choice in Choices)
                    {
                        list.Add(choice.Scores);
                    }
                }
            }
            else
            {
                list.Add(GoodOrderScores);
                list.Add(WrongOrderScores);
                foreach (var choice in Choices)
                {
                    list.Add(choice.Scores);
                }
            }
        }

        public bool NeedOutputIfNoRemainingChoice()
        {
            // This is true only when there are separate outputs, the mode is not Reorder and
            // selected choices are hidden.
            return !SingleOutput.Value && Mode != EQuizMode.Reorder && HideAlreadySelected.Value;
        }

        public List<MediaElement> GetNotLoadedMedias()
        {
            List<MediaElement> notLoadedMedias = new List<MediaElement>();
            // A choice is listed when its media path resolves to a MediaElement that has no
            // preview yet. Paths that do not resolve are skipped.
            foreach (var choice in Choices)
            {
                var me = MediaManager.Instance.GetMediaByPath(choice.Media.Value);
                if (me != null && me.preview == null)
                    notLoadedMedias.Add(me);
            }

            return notLoadedMedias;
        }

        public void SetGridCellsDimensions(GridLayoutGroup grid, int forcedColumnCount = -1)
        {
            float ratio = 1f;
            // ratio becomes the largest width/height among the image and movie previews. It starts
            // at 1, so portrait or square media leave it at 1.
            foreach (var choice in Choices)
            {
                MediaElement me = MediaManager.Instance.GetMediaByPath(choice.Media.Value);
                if (me != null && me.preview != null)
                {
                    if (me.Type == EMediaType.Image || me.Type == EMediaType.Movie)
                    {
                        float mediaRatio = (float)me.preview.width / me.preview.height;
                        if (mediaRatio > ratio)
                        {
                            ratio = mediaRatio;
                        }
                    }
                }
            }
            // The result is clamped to [1, 16/9]. For example, previews of 1920x1080 and 800x800
            // give 1.78, and a 3:1 panorama is cut down to 1.78.
            ratio = Mathf.Clamp(ratio, 1, MAX_MEDIA_RATIO);

            var gridRect = grid.GetComponent<RectTransform>().rect;
            float w = gridRect.width;
            float h = gridRect.height;
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            // A forcedColumnCount of 0 or more replaces the stored column count. A result of 0 or
            // less falls through to the automatic layout.
            int columnCount = forcedColumnCount >= 0 ? forcedColumnCount : GridColumnCount.Value;
            if (AutoGridLayout.Value || columnCount <= 0)
            {
                int bestColumnCount = 0;
                Vector2 bestCellSize = -Vector2.one;
                // Every column count from 1 to Choices.Count is tried, and the one giving the
                // widest cell wins. The strict > keeps the smaller column count on a tie.
                for (int i = 0; i < Choices.Count; ++i)
                {
                    int columns = i + 1;
                    var cellSize = GetCellSize(grid, w, h, columns, ratio);
                    if (cellSize.x > bestCellSize.x)
                    {
                        bestColumnCount = columns;
                        bestCellSize = cellSize;
                    }
                }
                grid.cellSize = bestCellSize;
                grid.constraintCount = bestColumnCount;
            }
            else
            {
                // A fixed count never exceeds the number of choices, so the grid never has empty
                // columns.
                int columns = Mathf.Min(Choices.Count, columnCount);
                grid.cellSize = GetCellSize(grid, w, h, columns, ratio);
                grid.constraintCount = columns;
            }
        }

        /// <summary>
        /// First the cell width fills the row. If the rows then overflow the height, the height is
        /// fitted to the rows and the width follows from ratio. For example, a 1000x600 grid with
        /// 10 spacing, 5 choices, 3 columns and ratio 1.5 gives 2 lines and a 326.7x217.8 cell,
        /// which fits. With 1 column it gives 5 lines, 666.7*5 overflows 560, and the cell is cut
        /// to 168x112.
        /// </summary>
        private Vector2 GetCellSize(GridLayoutGroup grid, float gridWidth, float gridHeight, int columns, float ratio)
        {
            // Compute lines count
            int lines = Mathf.CeilToInt((float)Choices.Count / columns);

            // Compute maximum cell width
            float w = gridWidth - (columns - 1) * grid.spacing.x;
            // The available height is the grid height minus the spacing between lines.
            float h = gridHeight - (lines - 1) * grid.spacing.y;

            // Compute maximum cell size
            float width = w / columns;
            float height = width / ratio;
            if (height * lines > h)
            {
                height = h / lines;
                width = height * ratio;
            }

            return new Vector2(width, height);
        }

        public void GetFlags(List<StringData> flagList)
        {
            // Reorder mode has no per-choice flags, so it adds none.
            if (Mode != EQuizMode.Reorder)
            {
                foreach (var choice in Choices)
                {
                    flagList.Add(choice.SelectedFlag);
                }
            }
        }

        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            // The names go into a HashSet, so choices sharing a flag name count once.
            if (Mode == EQuizMode.Reorder)
            {
                variables.Add(OrderVariableName.Value);
            }
            else
            {
                foreach (var choice in Choices)
                {
                    variables.Add(choice.SelectedFlag.Value);
                }
            }
        }

        public void GetVoiceOverID(RefsCollector refs)
        {
            refs.AddVoiceOverRef(QuestionSpeakerID);
            refs.AddVoiceOverRef(GoodCommentSpeakerID);
            refs.AddVoiceOverRef(WrongCommentSpeakerID);
        }

        public bool ShouldShowContinueButton()
        {
            // The button needs ShowAnswers together with either scoring or Reorder mode.
            return (EnableScore.Value || ReorderMode) && ShowAnswers.Value;
        }

        // Constants
        public const string RECAP_TITLE = "Recap_Title_Quiz";
        public const string RECAP_GOOD_COMMENT = "Recap_Element_GoodComment";
        public const string RECAP_WRONG_COMMENT = "Recap_Element_BadComment";

        public const float MIN_MEDIA_RATIO = 1f;
        /// <summary>
        /// This is the upper clamp for the media aspect ratio in SetGridCellsDimensions.
        /// </summary>
        public const float MAX_MEDIA_RATIO = 16f / 9f;
        public const int MAX_FEEDBACKS_LENGTH = 600;
    }

    /// <summary>
    /// The two type arguments link the editor block to its player counterpart, PlayerQuizBlock.
    /// </summary>
    public class QuizBlockInfo : BlockInfoContainer<QuizBlock, PlayerQuizBlock>
    {
    }
}
