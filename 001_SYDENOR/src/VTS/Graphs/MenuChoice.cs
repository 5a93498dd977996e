/*
 * Holds one menu entry's text, media and condition strings, and reports the text and media, but
 * not the condition, to RefsCollector.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
public class MenuChoice : DataObject
{
    public TextModel Text { get; private set; }
    public StringData Media { get; private set; }
    public StringData Condition { get; private set; }

    protected override void Create(bool isNew)
    {
        Text = TextModel.GetOrCreateTextModel(Data, "t", true);
        Media = Data.GetOrCreate("m", string.Empty);
        Condition = Data.GetOrCreate("c", string.Empty);
    }

    public void GetRefs(RefsCollector refs)
    {
        refs.AddText(Text);
        refs.AddMediaRef(Media, null);
    }
}
}
