/*
 * Holds what the digicode, numeric field and slider blocks share: an instruction with a voice-over
 * ID, media, scoring lists, a zoom flag, a background media and a variable that receives the given
 * answer. Each subclass calls base.Init first and supplies only GetRecapTitleKey, which OnGetRefs
 * uses as the recap title for the instruction.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;
using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
public abstract class NumberAbstractBlock : StatsBlock, ICustomVarSetterBlock, IScoreBlock, IVoiceOverBlock
{
    public TextModel Instruction { get; private set; }
    public StringData VoiceOverID { get; private set; }
    public StringData Media { get; private set; }

    public BoolData EnableScore { get; private set; }
    public BoolData ShowAnswers { get; private set; }
    public ListData GoodGeneralScore { get; private set; }
    public ListData WrongGeneralScore { get; private set; }

    public BoolData AllowZoom { get; private set; }

    public StringData GivenAnswerVariable { get; private set; }

    public BackgroundMediaInfo BackgroundMedia { get; private set; }

    public NumberAbstractBlock(string type)
        : base(type)
    {
        EditableParamsInReviewer = true;
    }

    protected override void Init(DictionaryData parameters)
    {
        base.Init(parameters);

        Instruction = TextModel.GetOrCreateTextModel(parameters, "q", true);
        // Read from the block's Data rather than from parameters.
        VoiceOverID = Data.GetOrCreate("vo", string.Empty);
        Media = parameters.GetOrCreate("me", string.Empty);
        EnableScore = parameters.GetOrCreate("e", true);
        ShowAnswers = parameters.GetOrCreate("a", false);
        GoodGeneralScore = parameters.GetOrCreateList("ggs");
        // Both general score lists go through CheckScoreList as soon as they are obtained.
        CheckScoreList(GoodGeneralScore);
        WrongGeneralScore = parameters.GetOrCreateList("wgs");
        CheckScoreList(WrongGeneralScore);
        AllowZoom = parameters.GetOrCreate("z", false);
        GivenAnswerVariable = parameters.GetOrCreate("gav", string.Empty);
        BackgroundMedia = BackgroundMediaInfo.GetOrCreate(parameters, "bm");
    }

    protected sealed override void InitConnectors()
    {
        // One input and two outputs; the override is sealed, so subclasses cannot change this
        // layout.
        AddConnector(EBlockConnectorType.Input);
        AddConnector(EBlockConnectorType.Output);
        AddConnector(EBlockConnectorType.Output);
    }

    protected override void OnGetRefs(RefsCollector refs)
    {
        base.OnGetRefs(refs);

        string recapTitleKey = GetRecapTitleKey();

        refs.AddText(recapTitleKey, string.Empty, Instruction, VoiceOverID);
        refs.AddMediaRef(Media, 0.4f, null);
        refs.AddVariable_Set(GivenAnswerVariable, null);
        refs.AddMediaRef(BackgroundMedia.MediaReference, null);
    }

    public void GetAssignedCustomVars(HashSet<string> variables)
    {
        // The value is added as it stands; the set keeps a single copy when several blocks name
        // the same variable.
        variables.Add(GivenAnswerVariable.Value);
    }

    public void GetScoreLists(List<ListData> list, bool usedOnly)
    {
        // With usedOnly set and scoring off, the list is left unchanged; otherwise the good list
        // and then the wrong list are appended.
        if (usedOnly && !EnableScore.Value)
            return;

        list.Add(GoodGeneralScore);
        list.Add(WrongGeneralScore);
    }

    public void GetVoiceOverID(RefsCollector refs)
    {
        refs.AddVoiceOverRef(VoiceOverID);
    }

    protected abstract string GetRecapTitleKey();
}
}
