/*
 * Models one pair in a pairing exercise: two PairingItem sides, each a media string plus a text,
 * and a flag variable name. OnGetRefs reports both sides and registers the flag as set, while
 * OnTrapGetRefs reports only the left side.
 */
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
public class PairingAnswer : DataObject
{
    public const string RECAP_CONTENT = "Recap_Content_PairingItem";

    public PairingItem LeftPart { get; private set; }
    public PairingItem RightPart { get; private set; }

    public StringData FlagName { get; private set; }

    /// <summary>
    /// True when either side's text is non-empty; media is ignored, so a pair made only of images
    /// gives false.
    /// </summary>
    public bool UseText => !string.IsNullOrEmpty(LeftPart.Text.GetText(true).Value) || !string.IsNullOrEmpty(RightPart.Text.GetText(true).Value);

    protected override void Create(bool isNew)
    {
        // Each side lives in its own nested dictionary, "lp" and "rp", inside this object's Data.
        LeftPart = DataObject.Create<PairingItem>(Data.GetOrCreateDictionary("lp"));
        RightPart = DataObject.Create<PairingItem>(Data.GetOrCreateDictionary("rp"));

        FlagName = Data.GetOrCreate("f", string.Empty);
    }

    public void OnGetRefs(RefsCollector refs)
    {
        LeftPart.OnGetRefs(refs);
        RightPart.OnGetRefs(refs);
        refs.AddVariable_Set(FlagName, null);
    }

    public void OnTrapGetRefs(RefsCollector refs)
    {
        // Only the left side is reported, and no flag is registered.
        LeftPart.OnGetRefs(refs);
    }

    public void GetFlags(List<StringData> flagList)
    {
        flagList.Add(FlagName);
    }

    public class PairingItem : DataObject
    {
        public StringData Media { get; private set; }
        public TextModel Text { get; private set; }

        protected override void Create(bool isNew)
        {
            Media = Data.GetOrCreate("m", string.Empty);
            Text = TextModel.GetOrCreateTextModel(Data, "t", true);
        }

        public void OnGetRefs(RefsCollector refs)
        {
            refs.AddText(PairingAnswer.RECAP_CONTENT, string.Empty, Text);
            refs.AddMediaRef(Media, 0.14f, null);

            // An item with neither media nor text raises a warning attached to its Media field.
            if (Media.IsNullOrEmpty && Text.GetText(true).IsNullOrEmpty)
            {
                refs.AddSuggestion(ESuggestionType.Warning, Media, "Pairing_EmptyItem");
            }
        }
    }
}
}
