/*
 * Plays a slider block: the player picks a value between two limits, and the answer is judged
 * correct when the value falls in a valid range. The limits and the valid range can each come from
 * a fixed value or an expression, through GetValue. Init also places a fill that marks the valid
 * range along the track. Validation scores and logs the answer, then either exits at once or shows
 * the correction and turns the button into a Continue that exits. Output 0 means correct and
 * output 1 means wrong.
 */
using SYDENOR.UIStyle;
using SYDENOR.VTS.Graphs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UISliderPlayer : UINumberAbstractPlayer<PlayerSliderBlock, SliderBlock>
    {
        [SerializeField]
        private UISliderValue _sliderValue;
        [SerializeField]
        private TMP_Text _minValue;
        [SerializeField]
        private TMP_Text _maxValue;
        [SerializeField]
        private Button _validateButton;

        [Header("Correction")]
        [SerializeField]
        private UICorrectionIcon _correctionIcon;
        [SerializeField]
        private GameObject _correctionContainer;
        [SerializeField]
        private RectTransform _fillAnswer;
        [SerializeField]
        private GameObject _minAnswerPointer;
        [SerializeField]
        private TMP_Text _minAnswerText;
        [SerializeField]
        private GameObject _maxAnswerPointer;
        [SerializeField]
        private TMP_Text _maxAnswerText;
        [SerializeField]
        private GameObject _monoAnswerPointer;
        [SerializeField]
        private TMP_Text _monoAnswerText;
        [SerializeField]
        private UIGraphicStyle _handlerStyle;
        [SerializeField]
        private UIGraphicStyle _borderEffect;

        private bool _success;

        protected override void OnSpecificInit()
        {
            _sliderValue.SetDisplay("{0}", Model.DecimalLimit.Value);
            UISlider slider = _sliderValue.Slider;
            slider.minValue = GetValue(Model.MinLimit, Model.MinLimitExpression);
            slider.maxValue = GetValue(Model.MaxLimit, Model.MaxLimitExpression);
            // Starts at 0 when 0 is inside the limits, else at the nearest limit; limits 5 to 10
            // start at 5.
            slider.value = Mathf.Clamp(0f, slider.minValue, slider.maxValue); // Default value
            // With DecimalLimit 0 the slider snaps to whole numbers. Otherwise each change is
            // rounded to that many decimals and written back, so 3.14159 with a limit of 2 becomes
            // 3.14.
            slider.wholeNumbers = Model.DecimalLimit.Value == 0;
            slider.onValueChanged.AddListener(f =>
            {
                f = MathUtils.RoundDecimal(f, Model.DecimalLimit.Value);
                slider.value = f;
            });

            // Grows the slider slightly while hovered; this handler is destroyed once the answer
            // is validated.
            MonoBehaviour slideOnHover = _sliderValue.GetOrAddComponent<UIOnHover>();
            ((UIOnHover)slideOnHover).OnStateChanged = b => Tweener.Begin(_sliderValue.gameObject, ANIM_DURATION, true)
                                                                  .Scale(b ? 1.1f : 1, true)
                                                                  .Smooth();

            _minValue.text = slider.minValue.ToString();
            _maxValue.text = slider.maxValue.ToString();

            _validateButton.SetTextOrPlaceholder(_project.ValidateButtonText, "Validate");
            _validateButton.AddListener(OnValidateClicked);
            _correctionIcon.SetActive(false);
            _correctionContainer.SetActive(false);
            _borderEffect.SetActive(false);

            // Fill interaction for Answer
            var min = GetValue(Model.MinValid, Model.MinValidExpression);
            var max = GetValue(Model.MaxValid, Model.MaxValidExpression);
            _minAnswerText.text = min.ToString();
            _maxAnswerText.text = max.ToString();
            // The single-value pointer shows the minimum, for when the valid range is one value.
            _monoAnswerText.text = _minAnswerText.text;

            // The valid range is placed as anchor fractions of the track: limits 0 to 100 with a
            // valid range of 20 to 50 give anchors 0.2 to 0.5.
            float fullSliderSize = slider.maxValue - slider.minValue;
            float total = min - slider.minValue;
            float remain = max - slider.minValue;
            _fillAnswer.anchorMin = new Vector2(total / fullSliderSize, _fillAnswer.anchorMin.y);
            _fillAnswer.anchorMax = new Vector2(remain / fullSliderSize, _fillAnswer.anchorMax.y);

			// Under OpenXR, a block without media has its children centered.
			if(AppInfos.OpenXR && !Model.Media.HasValue)
                GetComponentInChildren<CenterComponents>().Center();
		}

        private void OnValidateClicked()
        {
            GeneratePostGameInfos();
            if (Model.ShowAnswers.Value)
            { 
                DisplayCorrection();
                _validateButton.SetTextOrPlaceholder(_project.ContinueButtonText, "Continue");
                // Swapping the listener makes the next click exit instead of validating again.
                _validateButton.RemoveAllListener();
                _validateButton.AddListener(ExitAnimation);
            }
            else
            {
                ExitAnimation();
            }
        }

        private void GeneratePostGameInfos()
        {
            var slider = _sliderValue.Slider.value;
            // The valid range is read again here, so any expression is resolved again at
            // validation time.
            var min = GetValue(Model.MinValid, Model.MinValidExpression);
            var max = GetValue(Model.MaxValid, Model.MaxValidExpression);
            _success = Utils.IsBetween(slider, min, max);

            // save a given answer into a variable
            if (!Model.GivenAnswerVariable.IsNullOrEmpty)
            {
				// A whole value such as 4.0 is stored as the int 4; other values stay float.
				if(MathUtils.IsInteger(slider))
					_sim.AssignVariable(Block, Model.GivenAnswerVariable, Mathf.RoundToInt(slider));
				else
					_sim.AssignVariable(Block, Model.GivenAnswerVariable, slider);
			}

            if (Model.EnableScore.Value)
            {
                ListData scoreList = _success ? Model.GoodGeneralScore : Model.WrongGeneralScore;
                _sim.CurrentGame.AddSkillScores(scoreList);
                string choice = "Slider: " + _instruction.text;
                _sim.CurrentGame.AddScormInteraction(Block, scoreList, "-", _success ? "CORRECT" : "WRONG", choice, Scorm.EInteractionType.numeric);

                _sim.PlayScore(transform.position, ScoreData.GetScoreSum(PersistentSingleton<VTSEngine>.Instance.Scenario, scoreList));
            }

            Destroy(_sliderValue.GetComponent<UIOnHover>());
            SetInteractable(false);

            // Event payload: 1 or 0 for success, the chosen value, then the valid minimum and
            // maximum.
            object[] args = { _success ? 1 : 0, slider, min, max };
            _sim.AddGameEvent(new GameEvent(Block, "slid", args));
        }

        public void DisplayCorrection()
        {
            _correctionIcon.SetActive(true);
            _correctionIcon.SetState(_success);

            _correctionContainer.SetActive(true);

            // Whether to show a range or a single value is decided from the fixed MinValid and
            // MaxValid values; a single value shows its pointer only after a wrong answer.
            bool hasRange = Model.MinValid.Value != Model.MaxValid.Value;

            _minAnswerPointer.SetActive(hasRange);
            _maxAnswerPointer.SetActive(hasRange);
            _monoAnswerPointer.SetActive(!hasRange && !_success);

            // The slider colors, handle style and border effect all switch to the correct or wrong
            // look.
            var color = _success ? VTSStyles.CorrectColor : VTSStyles.WrongColor;
            _sliderValue.SetColors(color, Color.black);

            string key = _success ? "correct" : "wrong";
            _handlerStyle.SetStyleKey(key);

            _borderEffect.SetActive(true);
            _borderEffect.SetStyleKey(key);
        }

        public void SetInteractable(bool interactable)
        {
            _sliderValue.Slider.SetInteractable(interactable);
        }

        /// <summary>
        /// Passes the fixed value and the expression to GetVariableFloat, with any sign allowed.
        /// </summary>
        private float GetValue(FloatData data, StringData expression) => PlayerVariableUtils.GetVariableFloat(Block, data.Value, expression, ENumberSign.All);

        /// <summary>
        /// Locks input and raycasts, fades the block out, then fires the output when the fade ends.
        /// </summary>
        private void ExitAnimation()
        {
            SetInteractable(false);
            _validateButton.SetInteractable(false);
            gameObject.DeactivateRaycast();
            Tweener.Begin(gameObject, ANIM_DURATION)
                .Hidden()
                .Smooth()
                .SetCallback(TriggerOutput);
        }

        private void TriggerOutput()
        {
            Block.TriggerOutput(_success ? 0 : 1);
        }

        public override void Interrupt()
        {
            // Interrupting destroys the block at once, without firing an output or event.
            Destroy(gameObject);
        }
    }
}
