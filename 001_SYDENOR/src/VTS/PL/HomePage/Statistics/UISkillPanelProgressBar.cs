using SYDENOR.UIStyle;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace SYDENOR.VTS.PL.HomePage.Statistics
{
    public class UISkillPanelProgressBar : UISkillPanelDisplayer
    {
        [SerializeField] private RectTransform _progress;
        [SerializeField] private RectTransform _bestProgress;

        public static UISkillPanelProgressBar Create(
            string skillName,
            SkillEvaluationInfo skillEvalInfo,
            int skillscore,
            int bestSkillScore
        )
        {
            var panel = Prefabs.Instantiate<UISkillPanelProgressBar>();
            panel.InitDisplayer(skillName, skillEvalInfo, skillscore, bestSkillScore);
            return panel;
        }

        /// <summary>
        /// Fill fraction is (clamped score - min) / (max - min); with min 0, max 20 and score 15 the bar is
        /// 0.75 wide. A max equal to min divides by zero.
        /// </summary>
        protected override void DisplayScoreMode(int skillscore, int min, int max)
        {
            _progress.anchorMax = new Vector2((float)(Mathf.Clamp(skillscore, min, max) - min) / (max - min), 1f);
            _bestProgress.anchorMax = new Vector2((float)(Mathf.Clamp(_bestScoreValue, min, max) - min) / (max - min), 1f);
        }
    }
}
