/*
 * Describes a message block with a title, body text, validate button label, image, sound, volume
 * and color overrides. OnGetRefs sends the texts to the recap under RECAP_TITLE and registers the
 * image and sound as media, while GetVoiceOverID reports the speaker. MessageBlockInfo pairs it
 * with PlayerMessageBlock.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
public class MessageBlock : TransitionBlock, IVoiceOverBlock
{
    public const string RECAP_TITLE = "Recap_Title_Message";

    public TextModel Title { get; private set; }

    public BoolData OverrideColors { get; private set; }
    public StringData MainColor { get; private set; }
    public StringData MainContentColor { get; private set; }

    public TextModel Content { get; private set; }
    public StringData SpeakerID { get; private set; }
    public TextModel ValidateButtonText { get; private set; }
    public StringData Image { get; private set; }
    public StringData Sound { get; private set; }
    public FloatData Volume { get; private set; }

    public MessageBlock()
        : base("Message")
    {
        EditableParamsInReviewer = true;
    }

    protected override void Init(DictionaryData parameters)
    {
        Title = TextModel.GetOrCreateTextModel(parameters, "t", "TextTitle", true);
        OverrideColors = parameters.GetOrCreate("o", "OverrideColors", false);
        MainColor = parameters.GetOrCreate("b", "BackgroundColor", "#E87016");
        MainContentColor = parameters.GetOrCreate("c", "TextColor", "#FFFFFF");

        Image = parameters.GetOrCreate("i", "Image", string.Empty);
        Sound = parameters.GetOrCreate("a", "Sound", string.Empty);
        // Volume starts at 0.8 when the parameter has no stored value.
        Volume = parameters.GetOrCreate("v", "Volume", .8f);
        Content = TextModel.GetOrCreateTextModel(parameters, "m", "Text", true);
        // SpeakerID is read from the block's Data under "mk", not from parameters, so it sits
        // outside the dictionary passed in.
        SpeakerID = Data.GetOrCreate("mk", "SpeakerID", string.Empty);
        ValidateButtonText = TextModel.GetOrCreateTextModel(parameters, "k", "TextValidate", true);
    }

    protected override void OnGetRefs(RefsCollector refs)
    {
        base.OnGetRefs(refs);
        refs.AddText(RECAP_TITLE, "Recap_Element_Title", Title);
        // Only the body text is registered together with SpeakerID; the title and button text are
        // added without one.
        refs.AddText(RECAP_TITLE, "Recap_Element_Value", Content, SpeakerID);
        refs.AddText(RECAP_TITLE, "Recap_Element_Continue", ValidateButtonText);
        refs.AddMediaRef(Image, 0.13f, null);
        refs.AddMediaRef(Sound, null);
    }

    public void GetVoiceOverID(RefsCollector refs)
    {
        // Reports the same SpeakerID that was attached to the body text's recap entry.
        refs.AddVoiceOverRef(SpeakerID);
    }
}

public class MessageBlockInfo : BlockInfoContainer<MessageBlock, PlayerMessageBlock>
{}
}
