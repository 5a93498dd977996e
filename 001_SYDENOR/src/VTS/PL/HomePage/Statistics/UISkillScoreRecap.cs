/*
 * Fills one row of the export popup for one skill. The row shows the skill name and raw score.
 * When rules exist, it also shows the rule range and the score scaled to 0–100. Stars and a
 * comment come from the rule matching the score, and both are hidden when there is no such rule.
 */
using SYDENOR.UIStyle;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace SYDENOR.VTS.PL.HomePage.Statistics
{
    //! Skill score recap for Export Poup
    public class UISkillScoreRecap : MonoBehaviour
    {
        [SerializeField] private TMP_Text _skillName;
        [SerializeField] private TMP_Text _from;
        [SerializeField] private TMP_Text _to;
        [SerializeField] private TMP_Text _raw;
        [SerializeField] private TMP_Text _scaled;
        [SerializeField] private Image[] _stars;
        [SerializeField] private Sprite _filledStar;

        [SerializeField] private GameObject _commentContainer;
        [SerializeField] private TMP_Text _commentLabel;

        [SerializeField] private GameObject _indexDisplay;

        public void Init(Skill skill, bool hasRules, int min, int max, int rawScore, int index, SkillEvaluationRule matchingRule)
        {
            _skillName.text = skill.Name.GetText(true).Value;

            _raw.text = rawScore.ToString();

            // Shown only for even indices, so rows alternate.
            _indexDisplay.SetActive(index % 2 == 0);


            if (hasRules)
            {
                _from.text = min.ToString();
                _to.text = max.ToString();

                // With min 0, max 20 and a raw score of 15, this gives 0.75, shown as 75. The
                // clamp keeps the scaled value within 0 to 100.
                float scaledValue = Mathf.InverseLerp(min, max, rawScore);
                scaledValue = Mathf.Clamp01(scaledValue);

                _scaled.text = (Mathf.RoundToInt(scaledValue * 100)).ToString();
            }
            else
            {
                _from.text = "-";
                _to.text = "-";
                _scaled.text = "-";
            }

            // Fill stars
            if (matchingRule != null)
            {
                // Fills the first Stars images. With Stars at 3 and 5 images, images 0 to 2 get
                // the filled sprite and the loop stops at 3. The others keep their sprite.
                for (int i = 0; i < _stars.Length; i++)
                {
                    if (i > matchingRule.Stars.Value - 1) {
                        break;
                    }
                    _stars[i].sprite = _filledStar;
                }

                _commentLabel.text = matchingRule.Comment.GetText(true).Value;

                // The comment box is shown only when the rule's comment text is not empty.
                _commentContainer.gameObject.SetActive(!string.IsNullOrEmpty(_commentLabel.text));

            } else
            {
                // With no matching rule, every star image is hidden, not left empty.
                foreach (var star in _stars) {
                    star.gameObject.SetActive(false);
                }

                _commentContainer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fills stars in proportion to the scaled score. With min 0, max 20, a score of 10 and 5
        /// stars, the scaled value is 0.5, and images 0 to 2 are filled because 0, 0.2 and 0.4 are
        /// at most 0.5.
        /// </summary>
        private void FillStars(int skillscore, int min, int max)
        {
            float scaledValue = Mathf.InverseLerp(min, max, skillscore);
            scaledValue = Mathf.Clamp01(scaledValue);

            for (int i = 0; i < _stars.Length; i++)
            {

                if ((float)i / (float)_stars.Length <= scaledValue)
                    _stars[i].sprite = _filledStar;
            }
        }
    }
}
