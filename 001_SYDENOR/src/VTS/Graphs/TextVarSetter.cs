/*
 * One row of a TextVariablesBlock: a variable name, a dictionary key, a localized text and a
 * speaker ID, each stored under a one-letter key. GetDisplayString renders the row to match the
 * block's mode.
 */
namespace SYDENOR.VTS.Graphs
{
    public class TextVarSetter : DataObject
    {

        public StringData VariableName { get; private set; }
        public StringData DictionaryKey { get; private set; }
        public TextModel Text { get; private set; }
        public StringData SpeakerID { get; private set; }

        protected override void Create(bool isNew)
        {
            VariableName = Data.GetOrCreate("v", string.Empty);
            DictionaryKey = Data.GetOrCreate("k", string.Empty);
            Text = TextModel.GetOrCreateTextModel(Data, "t");
            SpeakerID = Data.GetOrCreate("s", string.Empty);
        }

        /// <summary>
        /// In SimpleVariables mode, the name "score" gives "score ◀ " followed by the text passed
        /// through Enquote, and an empty name shows "?". FillList shows only the text.
        /// FillDictionary runs the key, or "?", through WithBrackets before the arrow.
        /// </summary>
        public string GetDisplayString(TextVariablesBlock.EMode mode)
        {
            var text = Text.GetText().Value.Enquote();
            switch (mode)
            {
                case TextVariablesBlock.EMode.SimpleVariables: return $"{(VariableName.HasValue ? VariableName.Value : "?")} ◀ {text}";
                case TextVariablesBlock.EMode.FillList: return $"{text}";
                case TextVariablesBlock.EMode.FillDictionary: return $"{((DictionaryKey.HasValue) ? DictionaryKey.Value : "?").WithBrackets()} ◀ {text}";
            }
            return $"{text}";
        }
    }
}
