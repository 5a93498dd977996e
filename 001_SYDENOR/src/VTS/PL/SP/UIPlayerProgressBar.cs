/*
 * Shows the current game's progression as an image fill, optionally recoloured from the project,
 * and eases the fill toward the progression value each frame.
 */
using SYDENOR.VTS;
using SYDENOR.VTS.PL.SP;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP
{
    public class UIPlayerProgressBar : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        private UnityEngine.UI.Image _progressImage;
        private GameData _game;

        private float _currentVelocity = 0F;
        #endregion
        #region Methods
        public void Init(GameData gameData)
        {
            _game = gameData;

            Project project = ScenarioMain.Instance.Project;

            if (project.ProgressBarOverrideColors.Value && ColorUtility.TryParseHtmlString(project.ProgressBarColor.Value, out Color parsed))
            {
                // The style component is disabled so it does not replace the project colour. A
                // colour string that cannot be parsed leaves the styled colour in place.
                _progressImage.GetComponent<UIStyle.UIGraphicStyle>().enabled = false;
                _progressImage.color = parsed;
            }

            _progressImage.fillAmount = gameData.Progression.Value;
        }

        public void Update()
        {
            if (_game != null)
            {
                // SmoothDamp keeps its velocity in _currentVelocity between frames and approaches
                // the target over roughly 0.3 seconds. Nothing moves until Init supplies a game.
                _progressImage.fillAmount = Mathf.SmoothDamp(_progressImage.fillAmount, _game.Progression.Value, ref _currentVelocity, 0.3f);
            }
        }
        #endregion
    }
}
