/*
 * Plays a numeric-answer block: the player types a number, which is normalized as it is typed and
 * compared with an expected answer, then scored, logged and routed to one of two outputs.
 * OnSpecificInit wires the field and button and resolves the expected answer once. GoToNextStep is
 * a small state machine: the first press validates, and when answers are shown a second press
 * leaves. GeneratePostGameInfos sets _success, which DisplayCorrection and TriggerOutput read
 * afterwards.
 */
using System.Globalization;
using SYDENOR.VTS.Graphs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UINumericFieldPlayer : UINumberAbstractPlayer<PlayerNumericFieldBlock, NumericFieldBlock>
    {
        [SerializeField]
        private TMP_InputField _numberField;
        [SerializeField]
        private Button _validateButton;

        [Header("Correction")]
        [SerializeField]
        private UICorrectionIcon _answerIcon;
        /// <summary>
        /// Resolved once at init from an expression variable or the fixed value, and "0" when that
        /// comes out empty.
        /// </summary>
        private string _expectedAnswer;
        [SerializeField]
        private GameObject _correctionContainer;
        [SerializeField]
        private UICorrectionIcon _correctionIcon;
        [SerializeField]
        private TMP_Text _correctionText;

        /// <summary>
        /// Stays empty if nothing was typed, which CleanZerosInStringNumber turns into "0".
        /// </summary>
        private string _stringAnswer = string.Empty;
        private bool _success;
        private EBlockAnswerDisplayState _displayState;

        protected override void OnSpecificInit()
        {
            _numberField.onValueChanged.AddListener(OnFieldValueChanged);
            _numberField.onSubmit.AddListener(CheckNonDigit);

            // Restricts input to the allowed sign and decimal form; rejected input calls
            // OnFieldException, which wiggles the field.
            _numberField.ValidateNumericWithException(Model.AllowNegative.Value, Model.AllowDecimal.Value, OnFieldException);
            if (!AppInfos.OpenXR)
            {
                _numberField.Select();
            }
            _numberField.SupportWebMobile();
            if (AppInfos.useControllerInput)
            {
                _numberField.gameObject.GetOrAddComponent<XRInputField>();
            }

            _validateButton.SetTextOrPlaceholder(_project.ValidateButtonText, "Validate");
            _validateButton.AddListener(GoToNextStep);
            _answerIcon.gameObject.SetTransparent();
            _correctionContainer.SetTransparent();

			// Under the same sign and decimal rules as the field, GetValue returns the fixed
			// string when no variable resolves.
			_expectedAnswer = GetValue(Model.ExpectedAnswer, Model.ExpectedAnswerExpression);
			_expectedAnswer = string.IsNullOrEmpty(_expectedAnswer) ? "0" : _expectedAnswer;
		}

        /// <summary>
        /// Writes the normalized text back and only stores it on a call where the field already
        /// holds that form; assigning _numberField.text raises onValueChanged again, so the else
        /// branch runs on that second call. Example: "007.50" is written back as "7.50", and the
        /// re-raised call stores "7.5".
        /// </summary>
        private void OnFieldValueChanged(string value)
        {
            if (value.StartsWith(".") || value.StartsWith(","))
            {
                value = "0" + value;
            }

            if (value.StartsWith("0"))
            {
                value = value.TrimStart('0');
                if (string.IsNullOrEmpty(value))
                {
                    value = "0";
				}
            }

			// Needed again because trimming "0.5" leaves ".5", which becomes "0.5" here.
			if (value.StartsWith(".") || value.StartsWith(","))
			{
				value = "0" + value;
			}

			if (value != _numberField.text)
            {
                _numberField.text = value;
            }
            else
            {
                // Trailing zeros are dropped only after a separator, so "10" stays "10", while
                // "2.50" becomes "2.5" and "3." becomes "3".
                if(value.Contains(".") || value.Contains(","))
                {
					value = value.TrimEnd('0');
				}

				if (value.EndsWith(".") || value.EndsWith(","))
                {
                    value = value.Substring(0, value.Length - 1); // Remove last '.'
                }

                _stringAnswer = value;
            }
        }

        private void OnFieldException()
        {
            _numberField.transform.SetLocalAngleZ(0);
            Tweener.Begin(_numberField.gameObject, ANIM_DURATION, true)
                .Wiggle(1, 8);
        }

        /// <summary>
        /// Enter acts like the button on every frame the key goes down, except on web mobile.
        /// </summary>
        private void Update()
        {
            if (!AppInfos.WebMobile && ShortcutManager.EnterKeyDown)
            {
                GoToNextStep();
            }
        }

        /// <summary>
        /// In any state other than these two, including ExitAnimation, presses are ignored, so
        /// further Enter presses cannot start the exit twice.
        /// </summary>
        private void GoToNextStep()
        {
            switch (_displayState)
            {
                case EBlockAnswerDisplayState.PlayerAnswering:
                    Validate();
                    break;
                case EBlockAnswerDisplayState.AnswerDisplayed:
                    ExitAnimation();
                    break;
            }
        }

        /// <summary>
        /// Without ShowAnswers the block exits right after validating; otherwise the correction
        /// stays up and the button reads Continue.
        /// </summary>
        private void Validate()
        {
            GeneratePostGameInfos();
            if (Model.ShowAnswers.Value)
            {
                DisplayCorrection();
                _validateButton.SetTextOrPlaceholder(_project.ContinueButtonText, "Continue");
            }
            else
            {
                ExitAnimation();
            }
        }

        private void GeneratePostGameInfos()
        {
            bool CheckResult()
            {
                if (_stringAnswer.StartsWith("-") && !Model.AllowNegative.Value)
                {
                    return false;
                }

                // Both sides are cleaned so that, for example, "07,50" and "7.5" compare equal; a
                // leading minus fails first when negatives are disallowed.
                return CleanZerosInStringNumber(_stringAnswer) == CleanZerosInStringNumber(_expectedAnswer);
            }

            _success = CheckResult();

            // save a given answer into a variable
            if (!Model.GivenAnswerVariable.IsNullOrEmpty)
            {
                // Commas become dots for the invariant-culture parse; this also changes the answer
                // sent in the game event below.
                _stringAnswer = _stringAnswer.Replace(",", ".");
                object value = null;
                // Whole-number blocks store an int and decimal blocks a float; an answer that
                // fails to parse leaves the variable untouched.
                if (!Model.AllowDecimal.Value)
                {
                    if (int.TryParse(_stringAnswer, out int intValue))
                        value = intValue;
                }
                else
                {
                    if (float.TryParse(_stringAnswer, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatValue))
                        value = floatValue;
                }
                if(value != null)
				    _sim.AssignVariable(Block, Model.GivenAnswerVariable, value);
            }

			if (Model.EnableScore.Value)
            {
                // The good or wrong list is added to skill scores, recorded as a SCORM numeric
                // interaction, and its sum is passed to PlayScore.
                ListData scoreList = _success ? Model.GoodGeneralScore : Model.WrongGeneralScore;
                _sim.CurrentGame.AddSkillScores(scoreList);
                string choice = "Number: " + _instruction.text;
                _sim.CurrentGame.AddScormInteraction(Block, scoreList, "-", _success ? "CORRECT" : "WRONG", choice, Scorm.EInteractionType.numeric);
                _sim.PlayScore(transform.position, ScoreData.GetScoreSum(PersistentSingleton<VTSEngine>.Instance.Scenario, scoreList));
            }

            SetInteractable(false);

            // Event payload: 1 or 0 for success, the given answer, then the expected answer.
            object[] args = { _success ? 1 : 0, _stringAnswer, _expectedAnswer };
            _sim.AddGameEvent(new GameEvent(Block, "numb", args));
        }

        /// <summary>
        /// Shows the right or wrong icon and, over 0.5 s, fades the field's background to
        /// transparent and its text to white; the expected value appears only after a wrong answer.
        /// </summary>
        private void DisplayCorrection()
        {
            _displayState = EBlockAnswerDisplayState.AnswerDisplayed;
            _answerIcon.SetState(_success);
            Tweener.Begin(_answerIcon.gameObject, 0.5f)
                .Visible();

            // Lerp
            Color backColor = _numberField.targetGraphic.color;
            Color textColor = _numberField.textComponent.color;
            Color toColor = backColor;
            toColor.a = 0f;
            Tweener.Begin(_numberField.gameObject, 0.5f)
                .AddInterpolator(new FloatInterpolator(0f, 1f, (v) => _numberField.targetGraphic.color = Color.Lerp(backColor, toColor, v)))
                .AddInterpolator(new FloatInterpolator(0, 1f, (v) => _numberField.textComponent.color = Color.Lerp(textColor, Color.white, v)))
                .Smooth();

            if (_success)
                return;

            Tweener.Begin(_correctionContainer, 0.5f)
                .Visible();
            _correctionIcon.SetState(true);
            _correctionText.text = _expectedAnswer.ToString();
        }

        public void SetInteractable(bool interactable)
        {
            _numberField.SetInteractable(interactable);
            // The WebGLInput component is removed whenever present, whatever the argument.
            if (_numberField.transform.HasComponent<WebGLSupport.WebGLInput>())
            {
                _numberField.transform.DestroyComponent<WebGLSupport.WebGLInput>();
            }
        }

        private string GetValue(StringData data, StringData expression)
        {
            ENumberSign sign = Model.AllowNegative.Value ? ENumberSign.All : ENumberSign.Positive;
            if (Model.AllowDecimal.Value)
            {
                if (PlayerVariableUtils.GetVariableFloat(out float value, Block, expression, sign))
                    return value.ToString();
            }
            else
            {
                if (PlayerVariableUtils.GetVariableInt(out int value, Block, expression, sign))
                    return value.ToString();
            }
            return data.Value;
        }

        private string GetText(TextModel model, string placeholderKey) => model?.GetText().Value is string str && !string.IsNullOrEmpty(str) ? str : Loc.Get(placeholderKey);

        private void ExitAnimation()
        {
            _displayState = EBlockAnswerDisplayState.ExitAnimation;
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
            // Output 0 is taken on success, output 1 otherwise.
            Block.TriggerOutput(_success ? 0 : 1);
        }

        public override void Interrupt()
        {
            // Interrupting destroys the block at once, without firing an output or event.
            Destroy(gameObject);
        }

        private void CheckNonDigit(string value)
        {
            // On submit, the button is enabled only for empty text or text that passes IsDigit.
            _validateButton.interactable = string.IsNullOrEmpty(value) || value.IsDigit();
        }

        /// <summary>
        /// Puts a numeric string in one form for comparison: it removes leading zeros and trailing
        /// decimal zeros, turns a comma into a dot and keeps the sign. "-007.500" gives "-7.5",
        /// while "0.0" and "-0" both give "0", since zero results return early without the sign.
        /// </summary>
        public string CleanZerosInStringNumber(string number)
        {
            if (string.IsNullOrEmpty(number)) return "0";

            number = number.Trim();
            bool isNegative = number.StartsWith("-");
            if (isNegative)
                number=number.Substring(1);

            // Supprimer les zéros en début de chaîne
            number = number.TrimStart('0');
            if (string.IsNullOrEmpty(number)) return "0";

			// Supprimer les zéros en fin, seulement s'il y a une partie décimale
			if (number.Contains(".") || number.Contains(","))
			{
				number = number.TrimEnd('0');
				number = number.Replace(",", ".");
			}

			// Si après suppression il ne reste que le séparateur décimal
			if (number == ".")
				return "0";

            //remettre le meme signe que d'origine
            if (isNegative)
				number = "-" + number;

			return number;
        }
    }
}
