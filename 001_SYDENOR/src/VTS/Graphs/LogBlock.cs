/*
 * Defines a pass-through block with one input and one output that carries a text and a save flag.
 * LogData is a separate data object that holds a file name, and each type reports its own text to
 * RefsCollector.
 */
using SYDENOR.VTS;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
public class LogBlock : Block
{
    public TextModel Text { get; private set; }
    public BoolData SaveFile { get; private set; }

    public LogBlock()
            : base("Log")
    {
        EditableParamsInReviewer = true;
    }

    protected override void Init(DictionaryData parameters)
    {
        Text = TextModel.GetOrCreateTextModel(parameters, "t", "Text", true);
        SaveFile = parameters.GetOrCreate("s", "SaveFile", false);
    }

    protected sealed override void InitConnectors()
    {
        AddConnector(EBlockConnectorType.Input);
        AddConnector(EBlockConnectorType.Output);
    }

    protected override void OnGetRefs(RefsCollector refs)
    {
        base.OnGetRefs(refs);
        // Only Text is reported; SaveFile is a plain flag with nothing to collect.
        refs.AddText(Text);
    }
}

public class LogBlockInfo : BlockInfoContainer<LogBlock, PlayerLogBlock>
{ }

public class LogData : AdditionalDataObject
{
    public TextModel FileName { get; private set; }

    protected override void Create(bool isNew)
    {
        // The file name lives in this object's own Data, apart from any LogBlock parameters.
        FileName = TextModel.GetOrCreateTextModel(Data, "f", "FileName", true);
    }

    public override void GetRefs(RefsCollector refs)
    {
        base.GetRefs(refs);
        refs.AddText(FileName);
    }
}
}
