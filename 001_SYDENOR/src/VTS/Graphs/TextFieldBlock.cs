/*
 * Editor block with an instruction text, optional media and voice-over, and an expected answer
 * given either as text or as an expression. It also holds score lists for good and wrong answers
 * and a variable that receives the given answer. OnGetRefs registers these texts, media and
 * variables. GetScoreLists exposes the two score lists and GetVoiceOverID exposes the voice-over
 * key.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class TextFieldBlock : StatsBlock, ICustomVarSetterBlock, IScoreBlock, IVoiceOverBlock
    {
        public TextModel Instruction { get; private set; }
        public StringData VoiceOverID { get; private set; }
        public StringData Media { get; private set; }
        public TextModel ExpectedAnswer { get; private set; }
        public StringData ExpectedAnswerExpression { get; private set; }

        public BoolData UseCase { get; private set; }
        public IntData ErrorsLimit { get; private set; }
        public BoolData EnableScore { get; private set; }
        public BoolData ShowAnswers { get; private set; }
        public ListData GoodGeneralScore { get; private set; }
        public ListData WrongGeneralScore { get; private set; }
        public BoolData AllowZoom { get; private set; }
        public StringData GivenAnswerVariable { get; private set; }
        public BackgroundMediaInfo BackgroundMedia { get; private set; }

        public const string RECAP_CONTENT = "Recap_Content_TextField";

        public TextFieldBlock() : base("TextField")
        {
            EditableParamsInReviewer = true;
        }

        /// <summary>
        /// base.Init runs before this block's own values are read from the same parameters.
        /// </summary>
        protected override void Init(DictionaryData parameters)
        {
            base.Init(parameters);

            Instruction = TextModel.GetOrCreateTextModel(parameters, "q");
              // VoiceOverID is read from the block's Data, not from the parameters like the other
              // values.
              VoiceOverID = Data.GetOrCreate("vo", string.Empty);
            Media = parameters.GetOrCreate("m", string.Empty);
            ExpectedAnswer = TextModel.GetOrCreateTextModel(parameters, "ea");
            ExpectedAnswerExpression = parameters.GetOrCreate("eae", string.Empty);
            UseCase = parameters.GetOrCreate("us", true);
            // Defaults are UseCase on, ErrorsLimit 0 and EnableScore on, with ShowAnswers and
            // AllowZoom off.
            ErrorsLimit = parameters.GetOrCreate("el", 0);
            EnableScore = parameters.GetOrCreate("es", true);
            ShowAnswers = parameters.GetOrCreate("sa", false);
            GoodGeneralScore = parameters.GetOrCreateList("ggs");
            CheckScoreList(GoodGeneralScore);
            WrongGeneralScore = parameters.GetOrCreateList("wgs");
            CheckScoreList(WrongGeneralScore);
            AllowZoom = parameters.GetOrCreate("z", false);
            GivenAnswerVariable = parameters.GetOrCreate("gav", string.Empty);
            BackgroundMedia = BackgroundMediaInfo.GetOrCreate(parameters, "bm");
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            refs.AddText(Instruction, VoiceOverID);
            refs.AddMediaRef(Media, 0.4f, null);

            // An expression takes precedence: when ExpectedAnswerExpression has a value, only its
            // variable references are collected and the plain ExpectedAnswer text is not
            // registered.
            if (ExpectedAnswerExpression.HasValue)
            {
                refs.SearchVariableRefsInExpression(ExpectedAnswerExpression);
            }
            else
            {
                refs.AddText(ExpectedAnswer);
            }

            refs.AddVariable_Set(GivenAnswerVariable);

            refs.AddMediaRef(BackgroundMedia.MediaReference);

            // The numeric check looks at the ExpectedAnswer text even when an expression is set.
            // double.TryParse uses the current culture, so "42" always triggers the suggestion,
            // while "3,5" triggers it only in cultures with a comma decimal separator.
            if (refs.searchSuggestions)
            {
                StringData answer = ExpectedAnswer.GetText(true);
                if (double.TryParse(answer.Value, out _))
                {
                    refs.AddSuggestion(ESuggestionType.Suggestion, answer, "NumberInTextFieldBlock");
                }
            }
        }

        /// <summary>
        /// Adds the given-answer variable name as stored, matching the AddVariable_Set call in
        /// OnGetRefs.
        /// </summary>
        public void GetAssignedCustomVars(System.Collections.Generic.HashSet<string> variables)
        {
            variables.Add(GivenAnswerVariable.Value);
        }

        /// <summary>
        /// When usedOnly is set and scoring is disabled nothing is added; otherwise the good list
        /// is appended, then the wrong list.
        /// </summary>
        public void GetScoreLists(System.Collections.Generic.List<ListData> list, bool usedOnly)
        {
            if (usedOnly && !EnableScore.Value)
            {
                return;
            }

            list.Add(GoodGeneralScore);
            list.Add(WrongGeneralScore);
        }

        public void GetVoiceOverID(RefsCollector refs)
        {
            refs.AddVoiceOverRef(VoiceOverID);
        }
    }
}
