/*
 * Models a multiple-choice question block. McqBlock binds a list of McqAnswer objects, each
 * holding a text and a score list, and reads display, scoring and color options from its
 * parameters. OnGetRefs sends every text to the recap under one title, GetScoreLists exposes each
 * answer's scores, and GetVoiceOverID reports the speaker. MCQBlockInfo pairs the block with
 * PlayerMcqBlock.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;
using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
public class McqAnswer : DataObject
{
    public TextModel Text { get; private set; }
    public ListData Scores { get; private set; }

    protected override void Create(bool isNew)
    {
        Text = TextModel.GetOrCreateTextModel(Data, "t", "TextModel", true);
        Scores = Data.GetOrCreateList("s", "Scores");
        // Runs whatever the value of isNew, so existing score lists go through the same check as
        // new ones.
        ScoreData.CheckScoreList(Scores);
    }
}

public class McqBlock : StatsBlock, IScoreBlock, IScoredChoicesBlock, IVoiceOverBlock
{
    public const string RECAP_TITLE = "Recap_Title_MCQ";

    public BoolData Multiselection { get; private set; }
    public BoolData SingleOutput { get; private set; }
    public BoolData RandomDisplay { get; private set; }
    public BoolData ShowAnswers { get; private set; }
    public BoolData EnableScore { get; private set; }
    public BoolData NoMistake { get; private set; }
    public BoolData HideAlreadySelected { get; private set; }

    public BoolData OverrideColors { get; private set; }
    public StringData MainColor { get; private set; }
    public StringData MainContentColor { get; private set; }

    public TextModel Title { get; private set; }
    public TextModel Question { get; private set; }
    public StringData SpeakerID { get; private set; }
    public ObservableList<McqAnswer> Answers { get; private set; }
    public TextModel GoodComment { get; private set; }
    public TextModel BadComment { get; private set; }

    public McqBlock()
        : base("MCQ")
    {
        EditableParamsInReviewer = true;

        // The list is created here, before Init, because Init binds the stored answer list into
        // this same instance.
        Answers = new ObservableList<McqAnswer>();
    }

    protected override void Init(DictionaryData parameters)
    {
        base.Init(parameters);

        Multiselection = parameters.GetOrCreate("m", "Multiselection", false);
        SingleOutput = parameters.GetOrCreate("o", "SingleOutput", false);
        RandomDisplay = parameters.GetOrCreate("r", "RandomDisplay", false);
        ShowAnswers = parameters.GetOrCreate("s", "ShowAnswers", false);
        Title = TextModel.GetOrCreateTextModel(parameters, "t", "Title", true);
        Question = TextModel.GetOrCreateTextModel(parameters, "q", "Question", true);
        // SpeakerID comes from the block's Data rather than from parameters, unlike the fields
        // around it.
        SpeakerID = Data.GetOrCreate("sid", "SpeakerID", string.Empty);
        BindUtils.Bind(parameters.GetOrCreateList("a", "Answers"), Answers);

        // Ensures at least one answer after Init: an empty bound list gets one McqAnswer created
        // from null data.
        if (Answers.Count == 0)
        {
            Answers.Add(DataObject.Create<McqAnswer>(null));
        }

        // Scoring defaults to on, while every other flag read in Init defaults to off.
        EnableScore = parameters.GetOrCreate("e", "EnableScore", true);
        NoMistake = parameters.GetOrCreate("n", "NoMistake", false);
        HideAlreadySelected = parameters.GetOrCreate("h", "HideSelected", false);

        OverrideColors = parameters.GetOrCreate("oc", "OverrideColors", false);
        MainColor = parameters.GetOrCreate("c", "MainColor", "#E87016");
        MainContentColor = parameters.GetOrCreate("cc", "MainContentColor", "#FFFFFF");
        GoodComment = TextModel.GetOrCreateTextModel(parameters, "g", "GoodComment", true);
        BadComment = TextModel.GetOrCreateTextModel(parameters, "b", "BadComment", true);
    }

    protected override void InitConnectors()
    {
        AddConnector(EBlockConnectorType.Input);
        AddConnector(EBlockConnectorType.Output);
    }

    protected override void OnGetRefs(RefsCollector refs)
    {
        base.OnGetRefs(refs);
        // All recap entries share RECAP_TITLE and are added in this order: title, question with
        // its speaker, each answer, then the good and bad comments.
        refs.AddText(RECAP_TITLE, "Recap_Element_Title", Title);
        refs.AddText(RECAP_TITLE, "Recap_Element_Question", Question, SpeakerID);

        foreach (McqAnswer item in Answers)
        {
            refs.AddText(RECAP_TITLE, "Recap_Element_Answer", item.Text);
        }

        refs.AddText(RECAP_TITLE, "Recap_Element_GoodComment", GoodComment);
        refs.AddText(RECAP_TITLE, "Recap_Element_BadComment", BadComment);
    }

    public void GetScoreLists(List<ListData> list, bool usedOnly)
    {
        // With usedOnly set and scoring off, nothing is added; otherwise one list per answer is
        // appended, so three answers give three lists.
        if (usedOnly && !EnableScore.Value)
            return;

        foreach (McqAnswer answer in Answers)
        {
            list.Add(answer.Scores);
        }
    }

    public void GetVoiceOverID(RefsCollector refs)
    {
        refs.AddVoiceOverRef(SpeakerID);
    }
}

public class MCQBlockInfo : BlockInfoContainer<McqBlock, PlayerMcqBlock>
{ }
}
