/*
 * Builds the skill panels of the statistics page. UISkillPanelMono shows a title, a score and a
 * best score, and keeps its parts transparent through CanvasGroup alpha until AnimateEnter tweens
 * them in. UISkillPanelDisplayer adds a rule-based description and scores shown against the rules'
 * maximum. It also calls DisplayScoreMode, which subclasses override to draw the score as bars or
 * stars. Static Create methods instantiate the prefab and then run the matching Init.
 */
using SYDENOR.UIStyle;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace SYDENOR.VTS.PL.HomePage.Statistics
{
    public class UISkillPanelDisplayer : UISkillPanelMono
    {
        [SerializeField] private TMP_Text _description;

        /// <summary>
        /// Saved so that DisplayScoreMode overrides can draw the best score next to the current
        /// one.
        /// </summary>
        protected int _bestScoreValue;

        /// <summary>
        /// skillEvalInfo.Rules must not be empty, because the first and last rules give the range.
        /// UITabSkills only builds this kind of panel when rules exist.
        /// </summary>
        public void InitDisplayer(
                    string skillName,
                    SkillEvaluationInfo skillEvalInfo,
                    int score,
                    int bestScore
        )
        {
            InitBase(skillName, score);

            _bestScoreValue = bestScore;

            // Stays invisible until AnimateEnter fades it in.
            _description.GetOrAddComponent<CanvasGroup>().alpha = 0;

            // Find the matching rule
            var rule = skillEvalInfo.Rules.Find(r => (r.Min.Value <= score && score <= r.Max.Value));

            if (rule != null)
                _description.text = rule.Comment.GetText(true).Value;
            else
                _description.gameObject.SetActive(false);

            // Min comes from the first rule and max from the last. With rules 0–10 and 11–20 and a
            // score of 15, the label reads 15/20.
            var min = skillEvalInfo.Rules[0].Min.Value;
            var max = skillEvalInfo.Rules.GetLast().Max.Value;

            if (_scoreLabel != null)
                _scoreLabel.text = score.ToString().ToBold() + @"/" + max.ToString();

            if (_bestScoreLabel != null)
                _bestScoreLabel.text = Loc.Format("StatsBestScore_Format", (bestScore.ToString() + @"/" + max.ToString()).ToBold());

            // Runs last, so an override can replace the labels set above. The star panel does this
            // for the best score label.
            DisplayScoreMode(score, min, max);
        }

        /// <summary>
        /// Empty in the base class, which shows only the text labels.
        /// </summary>
        protected virtual void DisplayScoreMode(int skillscore, int min, int max)
        {

        }

        public override void AnimateEnter()
        {
            base.AnimateEnter();

            // Starts 0.2 s after the base fades, which begin the title at once and the score block
            // at 0.1 s.
            Tweener.Begin(_description.gameObject, 0.5f).Visible().SetDelay(0.2f);
        }
    }

    public class UISkillPanelMono : MonoBehaviour
    {
        [SerializeField] protected TMP_Text _title;
        [SerializeField] protected TMP_Text _scoreLabel;
        [SerializeField] protected TMP_Text _bestScoreLabel;
        [SerializeField] private GameObject _scoreDisplayer;

        public static UISkillPanelMono Create(string skillName, int skillscore, int bestSkillScore)
        {
            var panel = Prefabs.Instantiate<UISkillPanelMono>();
            panel.InitMono(skillName, skillscore, bestSkillScore);
            return panel;
        }

        protected void InitBase(string skillName, int skillscore)
        {
            _title.text = skillName;
            _title.GetOrAddComponent<CanvasGroup>().alpha = 0;
        }

        public void InitMono(
            string skillName,
            int skillscore,
            int bestSkillScore
        )
        {
            InitBase(skillName, skillscore);

            // Hidden here so that AnimateEnter can fade it in.
            _scoreDisplayer.GetOrAddComponent<CanvasGroup>().alpha = 0;

            if (_scoreLabel != null)
                _scoreLabel.text = skillscore.ToString().ToBold();

            if (_bestScoreLabel != null)
                _bestScoreLabel.text = Loc.Format("StatsBestScore_Format", bestSkillScore.ToString().ToBold());
        }

        public virtual void AnimateEnter()
        {
            Tweener.Begin(_title.gameObject, 0.5f).Visible();

            Tweener.Begin(_scoreDisplayer, 0.5f).Visible().SetDelay(0.1f);
        }
    }
}
