/*
 * One parameter of a function group, read from Data: a variable name, a switch between a text
 * value and an expression, the expression, a text and a speaker id. Both kinds of value are
 * stored, and IsTextVariable decides which one callers use.
 */
namespace SYDENOR.VTS.Graphs
{
    /// <summary>The FunctionParam is attached to the Group </summary>
    public class FunctionParam : DataObject
    {
        public StringData VariableName { get; private set; }
        public BoolData IsTextVariable { get; private set; }
        public StringData Expression { get; private set; }
        public TextModel Text { get; private set; }
        public StringData SpeakerID { get; private set; }


        protected override void Create(bool isNew)
        {
            VariableName = Data.GetOrCreate("v", string.Empty);
            IsTextVariable = Data.GetOrCreate("tv", false);
            Expression = Data.GetOrCreate("e", string.Empty);
            Text = TextModel.GetOrCreateTextModel(Data, "t");
            SpeakerID = Data.GetOrCreate("s", string.Empty);
        }
    }
}
