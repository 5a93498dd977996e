/*
 * Defines a free-standing note with text, a background color and an expand flag; it has no
 * connectors and displays its background color parsed from hex.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
public class NoteBlock : Block
{
    public const string DEFAULT_COLOR = "#F4E456";

    public StringData Text { get; private set; }
    /// <summary>
    /// Static, so a single value is shared by all NoteBlocks; it starts as DEFAULT_COLOR.
    /// </summary>
    public static string InitialColor { get; set; } = DEFAULT_COLOR;
    public StringData BackgroundColor { get; private set; }
    public BoolData ExpandDisplay { get; private set; }

    public NoteBlock()
            : base("Note")
    {
        // Together with the empty InitConnectors, this leaves a note with no connectors at all.
        HasInputs = false;
        HasOutputs = false;

        EditableParamsInReviewer = true;
    }

    protected sealed override void InitConnectors()
    { }

    protected override void Init(DictionaryData parameters)
    {
        Text = parameters.GetOrCreate("t", "Text", string.Empty);
        BackgroundColor = parameters.GetOrCreate("b", "BackgroundColor", DEFAULT_COLOR);
        ExpandDisplay = parameters.GetOrCreate("e", "Expand", false);
    }

    public void InitBackgroundColorWithLastUsedColor()
    {
        // Replaces whatever color Init read with the shared static value.
        BackgroundColor.Value = InitialColor;
    }

    protected override void OnGetRefs(RefsCollector refs)
    {
        base.OnGetRefs(refs);

        refs.AddNotLocalizedText(Text, true);
    }

    public override Color GetColorToDisplay()
    {
        return BackgroundColor.Value.HexaToColor();
    }
}

public class NoteBlockInfo : BlockInfoContainer<NoteBlock, PlayerNoteBlock>
{}
}
