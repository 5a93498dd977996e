/*
 * Drives the on-screen keypad for a digicode block. OnSpecificInit wires the ten digit buttons and
 * the reset, skip, validate and continue buttons, and resolves the expected answer once. Typed
 * digits collect in _stringAnswer, up to twelve characters. Validating compares that string with
 * the expected answer and records the variable, score, SCORM interaction and game event. It then
 * either shows the correction panel or fades out. The block output fired at the end is the integer
 * value of the answer state.
 */
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using TMPro;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIDigicodePlayer : UINumberAbstractPlayer<PlayerDigicodeBlock, DigicodeBlock>
	{
		/// <summary>
		/// Order matters here: TriggerOutput casts the state to int, so Success fires output 0,
		/// Wrong fires output 1 and Skip fires output 2.
		/// </summary>
		enum EAnswerState { Success, Wrong, Skip }

		[SerializeField]
		HorizontalOrVerticalLayoutGroup _layout;
        [SerializeField]
		protected RectTransform _digicodeTextContainer;
		[SerializeField]
		protected TMP_Text _digicodeText;
		[SerializeField]
		GridLayoutGroup _gridGroup;
        [SerializeField]
		Button[] _numeralButtons = new Button[10];
        [SerializeField]
		Button _skip;
		[SerializeField]
		Button _reset;
		[SerializeField]
		GameObject _resetHighlight;
		[SerializeField]
		Button _validate;
		[SerializeField]
		Button _continue;

		[Header("Correction")]
		[SerializeField]
		GameObject _digicodeContainer;
		[SerializeField]
		HorizontalOrVerticalLayoutGroup _solutionContainer;
		[SerializeField]
		UICorrectionIcon _answerIcon;
		[SerializeField]
		TMP_Text _answerText;
		[SerializeField]
		GameObject _correctionContainer;
		[SerializeField]
		TMP_Text _correctionText;

		/// <summary>
		/// _answer is the expected code, resolved once at init; _stringAnswer holds the digits
		/// typed so far.
		/// </summary>
		string _answer;
		string _stringAnswer = string.Empty;
        /// <summary>
        /// Stays Skip unless validation sees a typed answer or a match, so leaving through the skip
        /// button fires the skip output.
        /// </summary>
        EAnswerState _answerState = EAnswerState.Skip;

        bool IsMobile { get { return PersistentSingleton<VTSPlayer>.Instance.IsMobilePreview || AppInfos.MobileDevice; } }

		protected override void OnSpecificInit()
        {
			// Left-aligns the code row and the solution row when a media panel is shown beside
			// them; otherwise both are centred.
			var align = _mediaPanel.isActiveAndEnabled ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
			_layout.childAlignment = align;
			_solutionContainer.childAlignment = align;

			for (int i = 0; i < _numeralButtons.Length; i++)
            {
                // Copies the loop variable so each listener captures its own digit, not the shared
                // loop counter's final value.
                int index = i;
                _numeralButtons[i].AddListener(() => { AppendDigit(index); });
            }
            _reset.AddListener(ResetValue);
            ResetValue();
			_resetHighlight.SetTransparent();

            _skip.AddListener(OnSkipClicked);
            _skip.SetActive(Model.AllowEmptyExit.Value);
			_validate.AddListener(OnValidateClicked);
			// Stays disabled until a digit is typed; AppendDigit enables it and ResetValue
			// disables it again.
			_validate.interactable = false;

			if (IsMobile)
			{
				SwapOrientation();
			}

			_continue.SetTextOrPlaceholder(_project.ContinueButtonText, "Continue");
			_continue.AddListener(ExitAnimation);
			_solutionContainer.gameObject.SetTransparent();
			_solutionContainer.SetActive(false);

			// A resolved expression takes precedence over the literal expected answer.
			_answer = GetValue(Model.ExpectedAnswer, Model.ExpectedAnswerExpression);
        }
		/// <summary>
		/// Switches the keypad to four columns and moves reset, 0 and validate to sibling indices
		/// (i+1)*4-1, which gives 3, 7 and 11: the fourth cell of each of the first three rows.
		/// </summary>
		void SwapOrientation()
		{
			Button[] buttons = new Button[]
			{
				_reset,
				_numeralButtons[0],
				_validate
			};
			_gridGroup.constraintCount = 4;
			for (int i = 0; i < buttons.Length; i++)
				buttons[i].transform.SetSiblingIndex((i + 1) * 4 - 1);
			_digicodeTextContainer.sizeDelta = new Vector2(_digicodeTextContainer.sizeDelta.x, 30f);
			_gridGroup.cellSize = new Vector2(48f, 48f);
			this.ForceRebuildLayout();
		}
        public void AppendDigit(int value)
        {
            // Caps the code at twelve digits; a thirteenth press only flashes the reset highlight.
            if (_stringAnswer.Length >= 12)
            {
				AnimateResetHighlight();
				return;
            }
                
            _stringAnswer += value.ToString();

            // Set display
            string msg = _stringAnswer;
            // Password mode shows one asterisk per digit, so "123" displays as "***".
            if(Model.PasswordDisplay.Value)
            {
				msg = "";
				for (int i = 0; i < _stringAnswer.Length; i++)
					msg += "*";
			}
            _digicodeText.text = msg;

			_validate.interactable = true;
			_reset.interactable = true;
		}
        public void ResetValue()
        {
            _stringAnswer = string.Empty;
            _digicodeText.text = string.Empty;
			_validate.interactable = false;
			_reset.interactable = false;
		}
		void AnimateResetHighlight()
		{
			_resetHighlight.SetTransparent();
			Tweener.Begin(_resetHighlight, 0.2f).Visible().Loop(false, true);
		}

		#region Validate

		void OnSkipClicked()
        {
            ExitAnimation();
        }
		/// <summary>
		/// Post-game data must be generated first, because DisplayCorrection reads the answer state
		/// set there.
		/// </summary>
		void OnValidateClicked()
		{
			GeneratePostGameInfos();

			if (Model.ShowAnswers.Value)
				DisplayCorrection();
			else
				ExitAnimation();
		}
		void GeneratePostGameInfos()
		{
			// Uses exact string equality, so a typed "07" does not match an expected "7".
			bool success = (_stringAnswer == _answer);
			
			if (!string.IsNullOrEmpty(_stringAnswer) | success)
				_answerState = success ? EAnswerState.Success : EAnswerState.Wrong;

			if (!Model.GivenAnswerVariable.IsNullOrEmpty)
				_sim.AssignVariable(Block, Model.GivenAnswerVariable, _stringAnswer);

			if (Model.EnableScore.Value)
			{
				ListData generalScore = success ? Model.GoodGeneralScore : Model.WrongGeneralScore;
				_sim.CurrentGame.AddSkillScores(generalScore);

				string instanceName = "Digicode: " + _instruction.text;

				_sim.CurrentGame.AddScormInteraction(Block, generalScore, "-", success ? "CORRECT" : "WRONG", instanceName, SP.Scorm.EInteractionType.numeric);
                _sim.PlayScore(transform.position, ScoreData.GetScoreSum(PersistentSingleton<VTSEngine>.Instance.Scenario, generalScore));
            }

            // Locks the keypad and the skip button so the answer cannot change after validation.
            SetInteractable(false);
			// Event payload: 1 or 0 for success, then the typed code, then the expected code.
			object[] eventParams = new object[]
            {
                success ? 1 : 0,
                _stringAnswer,
                _answer
            };
            _sim.AddGameEvent(new GameEvent(Block, "digi", eventParams));
		}

		public void DisplayCorrection()
		{
			// Relies on _answerState already being set by GeneratePostGameInfos.
			bool success = (_answerState == EAnswerState.Success);

			// Fadeout digicode
			Tweener.Begin(_digicodeContainer, ANIM_DURATION).Hidden().Smooth(true).SetCallback(() =>
			{
				// Show the given answer
				_answerIcon.SetState(success);
				_answerText.text = _stringAnswer;

				// Display corrections
				_correctionContainer.SetActive(!success);
				_correctionText.text = _answer;

				_solutionContainer.SetActive(true);
				Tweener.Begin(_solutionContainer.gameObject, ANIM_DURATION).Visible().Smooth(true);
			});
		}

		public void SetInteractable(bool interactable)
		{
			_skip.SetInteractable(interactable);
            // A CanvasGroup on the grid (added if absent) toggles every keypad button at once.
            _gridGroup.GetOrAddComponent<CanvasGroup>().interactable = interactable;
		}

		#endregion

		/// <summary>
		/// Returns the expression result when it yields a valid non-negative integer text;
		/// otherwise it returns the literal value.
		/// </summary>
		string GetValue(StringData data, StringData expression)
        {
            string answer;
            if(GetVariableIntOrString(out answer, expression))
            {
                return answer;
            }
            return data.Value;
        }

        /// <summary>
        /// Get a string value of a variable that is a non-negative integer or a string holding one, returning false in any other case.
        /// </summary>
        /// <returns>true if value was set, false otherwise</returns>
        public bool GetVariableIntOrString(out string value, StringData variableValue)
        {
            value = string.Empty;

            if (!variableValue.HasNonEmptyValue)
                return false;

            ScenarioMain scenario = Singleton<ScenarioMain>.Instance;
            if (scenario == null)
                return false;

            object data = scenario.ParseExpression(Block, variableValue);
            if (data == null)
                return false;

            if (data is int i)
            {
                if (i < 0)
                {
                    scenario.AddLocalizedVarError(Block, variableValue, nameof(Loc.Player_VariableIntegerOrText_InvalidCast));
                    return false;
                }
                value = i.ToString();
                return true;
            }
            if (data is string s)
            {
                if (!int.TryParse(s, out int resultI))
                {
                    scenario.AddLocalizedVarError(Block, variableValue, nameof(Loc.Player_VariableIntegerOrText_InvalidCast));
                    return false;
                }
                else if (resultI < 0)
                {
                    scenario.AddLocalizedVarError(Block, variableValue, nameof(Loc.Player_VariableIntegerOrText_InvalidCast));
                    return false;
                }

                // Returns the string as written, not the parsed number, so leading zeros such as
                // "007" survive the comparison with typed digits.
                value = s;
                return true;
            }
            scenario.AddLocalizedVarError(Block, variableValue, nameof(Loc.Player_VariableIntegerOrText_InvalidCast));
            return false;
        }
        private void ExitAnimation()
        {
            // Disables all input before the fade, so the output can only be triggered once from
            // here.
            SetInteractable(false);
            _continue.SetInteractable(false);
            gameObject.DeactivateRaycast();
            Tweener.Begin(gameObject, ANIM_DURATION).Hidden().Smooth(true).SetCallback(TriggerOutput);
        }
		private void TriggerOutput()
		{
			Block.TriggerOutput((int)_answerState);
		}
		public override void Interrupt()
		{
            // Destroys the screen immediately without firing any output.
            Destroy(gameObject);
        }

	}
}
