/*
 * Shows a skill score as a row of star images. The range from the first to the last rule is split
 * into one equal interval per star. Stars up to the current score get the filled sprite. Further
 * stars up to the best score get the best sprite. The best score label is rewritten as a star
 * count.
 */
using SYDENOR.UIStyle;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace SYDENOR.VTS.PL.HomePage.Statistics
{
    public class UISkillPanelStar : UISkillPanelDisplayer
    {
        [SerializeField] private Image[] _stars;

        [SerializeField] private Sprite _filledStar;

        [SerializeField] private Sprite _bestStar;

        public static UISkillPanelStar Create(
            string skillName,
            SkillEvaluationInfo skillEvalInfo,
            int score,
            int bestScore
        )
        {
            var panel = Prefabs.Instantiate<UISkillPanelStar>();
            panel.InitDisplayer(skillName, skillEvalInfo, score, bestScore);
            return panel;
        }

        protected override void DisplayScoreMode(int skillscore, int min, int max)
        {
            void changeImage(Image parent, Sprite sprite)
            {
                parent.sprite = sprite;
                parent.GetOrAddComponent<UIGraphicStyle>().SetStyleKey("player_main");
            }

            // The score is clamped to the range, so the first star is always filled.
            skillscore = Mathf.Clamp(skillscore, min, max);

            // With min 0, max 20 and 5 stars, each star covers 4 points. A score of 9 fills stars
            // 0 to 2 (0, 4 and 8 are at most 9). A best score of 15 gives a best index of
            // ceil(3.75) = 4, so star 3 gets the best sprite.
            var intervalLength = (float)(max - min) / (float)_stars.Length;
            var bestStarIndex = Mathf.CeilToInt((Mathf.Clamp(_bestScoreValue, min, max) - min) / intervalLength);

            for (int i = 0; i < _stars.Length; i++)
            {
                // A star matching neither branch keeps whatever sprite it already had.
                if (i * (intervalLength) <= skillscore - min)
                    changeImage(_stars[i], _filledStar);
                else if (i <= bestStarIndex - 1)
                    changeImage(_stars[i], _bestStar);
            }

            _bestScoreLabel.text = Loc.Format("StatsBestScore_Format", (bestStarIndex.ToString() + " " + Loc.Get("LabelStar")).ToBold());
        }
    }
}
