/*
 * QuizChoice holds the data of one quiz answer: media path, text, score list, condition expression
 * and flag name. Each one is bound to an entry of the object's Data dictionary, and missing
 * entries are created with empty defaults.
 */
namespace SYDENOR.VTS.Graphs
{
    public class QuizChoice : DataObject
    {
        public StringData Media { get; private set; }
        public TextModel Text { get; private set; }
        public ListData Scores { get; private set; }
        public StringData Condition { get; private set; }
        public StringData SelectedFlag { get; private set; }

        protected override void Create(bool isNew)
        {
            Media = Data.GetOrCreate("m", "Media", string.Empty);
            Text = TextModel.GetOrCreateTextModel(Data, "t", "Text");
            Scores = Data.GetOrCreateList("s", "Scores");
            // The score list is checked as soon as it is read, the same way QuizBlock checks its
            // order score lists.
            ScoreData.CheckScoreList(Scores);
            Condition = Data.GetOrCreate("c", "Condition", string.Empty);
            SelectedFlag = Data.GetOrCreate("f", "FlagName", string.Empty);
        }
    }
}
