/*
 * The visual part of the scene transition that TransitionManager drives. It exposes the cover
 * panel and loading text, turns the spinner, and eases the progress fill toward Progress while the
 * panel is visible. It can switch between the spinner and the progress bar either at once or with
 * a tween, and it sets style keys and the loading text for each transition.
 */
using SYDENOR.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    using SYDENOR.UIStyle;

    public class UITransitionDisplay : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _transitionPanel;
        public CanvasGroup TransitionPanel
        {
            get { return _transitionPanel;  }
        }

        [SerializeField]
        private CanvasGroup _progressContainer;

        [SerializeField]
        private Image _progressFill;

        [SerializeField]
        private CanvasGroup _spinnerCanvasGroup;

        [SerializeField]
        private Transform _spinner;

        [SerializeField] private TMP_Text _loadingText;

        [SerializeField]
        private UILocalizer _loadingTextLocalizer;

        public TMP_Text LoadingText
        {
            get { return _loadingText; }
        }

        public float Progress { get; private set; }

        private float _fillVelocity;

        public const float PROGRESS_INTERP_TIME = 0.2f;

        private void Start()
        {
            _progressFill.fillAmount = 0f;
            // The style key depends on VTSInfos.PlayerMulti, the same rule UpdateStyle uses.
            var spriteKey = VTSInfos.PlayerMulti?"player_main": "main";
            _spinner.GetComponent<UIGraphicStyle>().SetStyleKey(spriteKey);
            
        }

        private void Update()
        {
            // Nothing is animated while the panel is inactive or fully transparent.
            if (_transitionPanel.gameObject.activeSelf && _transitionPanel.alpha > 0f)
            {
                if (_spinnerCanvasGroup.alpha > 0f)
                {
                    // Uses unscaled time at 120 degrees per second, so the spinner keeps turning
                    // when Time.timeScale is 0.
                    _spinner.SetLocalAngleZ(_spinner.eulerAngles.z - (Time.unscaledDeltaTime * 120f));
                }

                if (_progressContainer.alpha > 0f)
                {
                    // SmoothDamp eases toward Progress over about PROGRESS_INTERP_TIME.
                    // _fillVelocity keeps its speed from one frame to the next.
                    _progressFill.fillAmount = Mathf.SmoothDamp(_progressFill.fillAmount, Progress, ref _fillVelocity, PROGRESS_INTERP_TIME);
                }
            }
        }

        public void ShowProgressDisplayInstant(bool show)
        {
            // Stops any tween that ShowProgressDisplaySmooth started on this same object, so the
            // two do not conflict.
            Tweener.Stop(gameObject);

            // The spinner and the progress bar are opposites: one is at 1 while the other is at 0.
            _spinnerCanvasGroup.alpha = show ? 0f : 1f;
            _progressContainer.alpha = show ? 1f : 0f;
            ToggleFillerBlink(show);
        }

        public void ShowProgressDisplaySmooth(bool show)
        {
            Tweener.Begin(gameObject, .65f, true).Smooth(true, true, 2f).AddInterpolator(
                    new FloatInterpolator(
                        _progressContainer.alpha,
                        show ? 1f : 0f,
                        new InterpSetter<float>(
                            (v) =>
                            {
                                // One value sets both alphas, so they always add up to 1 during
                                // the 0.65 s tween.
                                _progressContainer.alpha = v;
                                _spinnerCanvasGroup.alpha = 1f - v;
                                }
                        )
                    )
                );

            ToggleFillerBlink(show);
        }

        private void ToggleFillerBlink(bool show)
        {
            if (show)
            {
                // The fill starts at 0.4 alpha and loops toward visible, which makes it pulse
                // while the bar is shown.
                _progressFill.GetOrAddComponent<CanvasGroup>().alpha = .4f;
                Tweener.Begin(_progressFill.gameObject, 1f).Visible().Smooth(true, true, 2f).Loop(true, true);
            }
            else
            {
                Tweener.Stop(_progressFill.gameObject);
            }
        }

        public void SetProgress(float progress)
        {
            // A lower value resets the fill and its velocity, so the bar refills from empty
            // instead of sliding back. Example: fill at 0.8 and SetProgress(0.3) gives 0, then
            // eases up to 0.3.
            if(progress < _progressFill.fillAmount)
            {
                _progressFill.fillAmount = 0f;
                _fillVelocity = 0f;
            }
            // Stored clamped: 1.4 becomes 1 and -0.2 becomes 0.
            Progress = Mathf.Clamp01(progress);
        }

        public void AddProgress(float progressDelta)
        {
            // Adds to the clamped value: 0.9 plus 0.3 gives 1.
            SetProgress(Progress + progressDelta);
        }

        public void RefreshStyle()
        {
            _spinner.GetComponent<UIGraphicStyle>().UpdateStyle();
            _progressFill.GetComponent<UIGraphicStyle>().UpdateStyle();
        }

        public void UpdateStyle(bool isTransitionTextualized)
        {
            var spriteKey = VTSInfos.PlayerMulti ? "player_main" : "main";
            _spinner.GetComponent<UIGraphicStyle>().SetStyleKey(spriteKey);
            _progressFill.GetComponent<UIGraphicStyle>().SetStyleKey(spriteKey);

            if (isTransitionTextualized)
            {
                // The scenario loading text is upper-cased; when it is empty the getter is cleared
                // below.
                string scenarioName = VTSEngine.Instance.Project.ScenarioLoadingText.GetText(true).Value.ToUpper();

                if (!string.IsNullOrEmpty(scenarioName)){
                    // The lambda captures the string as read now, so later changes to the project
                    // text are not shown.
                    _loadingTextLocalizer.SetTextGetter(() => { return scenarioName;}, "APP");
                }
                else {
                    _loadingTextLocalizer.SetTextGetter(null, "APP");
                }
            
            }else{
                _loadingTextLocalizer.SetTextGetter(null, "APP");
            }
        }
    }
}
