/*
 * Snapshot of one reply for display and selection: its scores, their sum for the current scenario,
 * and its question text with variables replaced, all computed once at construction. Only
 * AlreadySelected can change afterwards; the UI sets it after the reply's first validation.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class QaReplyInfo
    {
        public QaReply Model { get; private set; }
        public int ModelIndex { get; private set; }
        public ListData Scores { get; private set; }
        public int TotalScore { get; private set; }
        public string Text { get; private set; }
        public bool AlreadySelected { get; set; }
        public bool HideSelected { get; private set; }
        public bool Visible { get; private set; }


        public QaReplyInfo(QaReply model, int index, bool alreadySelected, bool hideSelected, bool visible)
        {
            Model = model;
            ModelIndex = index;
            Scores = model.Scores;
            TotalScore = ScoreData.GetScoreSum(VTSEngine.Instance.Scenario, Scores);
            Text = ScenarioMain.ReplaceTextVariables(Model.Question, true);
            AlreadySelected = alreadySelected;
            HideSelected = hideSelected;
            Visible = visible;
        }

        public bool CanBeSelected()
        {
            // A reply is not selectable if it is hidden by a failed condition, or if it was
            // already chosen while HideSelected is on.
            return this.Visible && (!HideSelected || !AlreadySelected);
        }
    }
}
