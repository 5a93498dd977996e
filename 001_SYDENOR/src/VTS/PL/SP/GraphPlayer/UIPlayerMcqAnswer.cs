/*
 * One answer toggle of the MCQ panel. Init binds the answer text and stores the model, its index
 * in the question's answer list and its summed score. Selected reads the toggle state. After
 * validation, ShowAnswer colours the toggle by the score's sign and by whether it was picked.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIPlayerMcqAnswer : MonoBehaviour
    {
        //---------------------------------------------------------------------

        [SerializeField] private TMP_Text _text = default;

        //---------------------------------------------------------------------
        #region Public

        public McqAnswer Model { get; private set; }
        public int ModelIndex { get; private set; }
        public int TotalScore { get; private set; }
        public Toggle Toggle { get; private set; }

        public bool Selected => Toggle.isOn;

        //---------------------------------------------------------------------

        public void Init(McqAnswer answer, int index)
        {
            Model = answer;
            ModelIndex = index;
            // The Toggle must sit on the same GameObject. Selected and UIMcqPlayer rely on it from
            // Init onward.
            Toggle = GetComponent<Toggle>();

            // Text
            _text.VariableTextBind(answer.Text);

            // Score
            TotalScore = ScoreData.GetScoreSum(PersistentSingleton<VTSEngine>.Instance.Scenario, answer.Scores);
        }

        public string GetText()
        {
            return _text.text;
        }

        public void ShowAnswer()
        {
            Destroy(Toggle.gameObject.GetComponent<SYDENOR.UIStyle.UIToggleStyle>());

            Color color;
            // Green for a positive total, red for a negative one and gray for zero. An unselected
            // answer then gets a faded, darker tone and gray text, and a selected one a lighter
            // tone and white text. Example: an unselected wrong answer shows dull red.
            if (TotalScore > 0)
            {
                color = Color.green;
            }
            else if (TotalScore < 0)
            {
                color = Color.red;
            }
            else
            {
                color = Color.gray;
            }

            if (!Selected)
            {
                color = color.Pastel(0.6f).Darker();
                _text.color = Color.gray;
            }
            else
            {
                color = color.Lighter();
                _text.color = Color.white;
            }

            Toggle.SetColors(color.Derive(0.8f));
        }

        #endregion
    }
}
