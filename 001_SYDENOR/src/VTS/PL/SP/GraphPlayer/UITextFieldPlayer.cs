/*
 * Shows a free-text question and reports the outcome through the block's outputs. The Validate
 * button and the Enter key both go through GoToNextStep. The first press scores the typed text
 * against the expected answer and stores the variable, skill scores, SCORM interaction and game
 * event. It then either shows the correction, leaving a second press to exit, or exits at once.
 * The exit fade ends by firing the output whose index is the EAnswerState value.
 */
using System;
using WebGLSupport;
using SYDENOR.UIStyle;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;
using UnityEngine.EventSystems;

using SYDENOR.VTS.PL.Medias;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class UITextFieldPlayer : UIPlayerBlock<PlayerTextFieldBlock, TextFieldBlock>
	{
		private const float ANIM_DURATION = 0.3f;

		/// <summary>
		/// The member order is the output index fired in TriggerOutput: Success 0, Wrong 1, Skip 2.
		/// </summary>
		private enum EAnswerState
		{
			Success,
			Wrong,
			Skip,
		};
		/// <summary>
		/// Stays Skip unless the panel exits without validating. Interrupt destroys the panel
		/// without firing any output.
		/// </summary>
		private EAnswerState _answerState = EAnswerState.Skip;

		[SerializeField] private UIBackgroundMedia _backgroundMedia;
		[SerializeField] private UIPlayerMediaPanel _mediaPanel;

		[SerializeField] private TMP_Text _instruction;
		[SerializeField] private TMP_InputField _answerField;

		[SerializeField] private Button _validateButton;

		[SerializeField] private UICorrectionIcon _answerIcon;
		[SerializeField] private GameObject _correctionContainer;
		[SerializeField] private UICorrectionIcon _correctionIcon;
		[SerializeField] private TMP_Text _correctionText;

		private EBlockAnswerDisplayState _displayState;

		protected override void OnInit()
		{
			_backgroundMedia.SetMediaInfo(Model.BackgroundMedia);

			_mediaPanel.Init(Model.Media, Model.AllowZoom, transform);

			_instruction.VariableTextBind(Model.Instruction);

			if (!AppInfos.OpenXR) _answerField.Select();

			_answerField.SupportWebMobile();

			if (AppInfos.useControllerInput)
				_answerField.gameObject.GetOrAddComponent<XRInputField>();

			_validateButton.SetTextOrPlaceholder(_project.ValidateButtonText, "Validate");
			_validateButton.AddListener(GoToNextStep);

			_answerIcon.gameObject.SetTransparent();
			_correctionContainer.SetTransparent();

			// The panel starts hidden and fades in; raycasts and the voice-over only start once
			// the fade-in has finished.
			gameObject.SetVisible(false, 0);

			Tweener.Begin(gameObject, ANIM_DURATION)
					.Visible()
					.Smooth(true, true, 2f)
					.SetCallback(OnOpenAnimEnd);
		}

		private void OnOpenAnimEnd()
		{
			gameObject.SetBlocksRaycasts(true);
			VoiceOverPlayer.PlayVoice(gameObject, Model.Instruction, Model.VoiceOverID);
		}

		private void Update()
		{
			if (!AppInfos.WebMobile && ShortcutManager.EnterKeyDown)
				GoToNextStep();
		}

		/// <summary>
		/// Presses during the exit animation fall through both cases, so the output cannot be fired
		/// twice.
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

		private void Validate()
		{
			GeneratePostGameInfos();

			if (Model.ShowAnswers)
			{
				DisplayCorrection();
				_validateButton.SetTextOrPlaceholder(_project.ContinueButtonText, "Continue");
			}
			else
				ExitAnimation();
		}

		private void GeneratePostGameInfos()
		{
			// The expected answer can be overridden by an expression evaluated against the
			// scenario variables.
			string answer = GetValue(Model.ExpectedAnswer.GetText(), Model.ExpectedAnswerExpression);

			bool CheckResult()
			{
				string input = _answerField.text;
				// Without UseCase both strings are lower-cased, so "Paris" and "paris" match.
				if (!Model.UseCase)
				{
					answer = answer.ToLower();
					input = input.ToLower();
				}

				// The answer passes when the edit distance is at most ErrorsLimit. For example,
				// with a limit of 1, "colour" against "color" has distance 1 and passes, but a
				// limit of 0 needs an exact match.
				return Model.ErrorsLimit >= StringUtils.CalculateLevenshteinDistance(input, answer);
			}

			bool isGoodAnswer = CheckResult();
			
			_answerState = isGoodAnswer ? EAnswerState.Success : EAnswerState.Wrong;

			// The raw typed text is stored, not the lower-cased copy used for the comparison.
			if (!Model.GivenAnswerVariable.IsNullOrEmpty)
				_sim.AssignVariable(Block, Model.GivenAnswerVariable, _answerField.text);

			if (Model.EnableScore)
			{
				ListData scores = isGoodAnswer ? Model.GoodGeneralScore : Model.WrongGeneralScore;
				_sim.CurrentGame.AddSkillScores(scores);
					
				string answerDescription = "TextField: " + _instruction.text;
				_sim.CurrentGame.AddScormInteraction(Block, scores, "-", isGoodAnswer ? "CORRECT" : "WRONG", answerDescription, EInteractionType.fill_in);

				_sim.PlayScore(transform.position, ScoreData.GetScoreSum(VTSEngine.Instance.Scenario, scores));
			}

			SetInteractable(false);

			// Event payload: 1 or 0 for correct, then the typed text, then the expected answer.
			// The expected answer is lower-cased when UseCase is off.
			object[] listValues = {
										(isGoodAnswer) ? 1 : 0,
										_answerField.text,
										answer
								  };

			_sim.AddGameEvent(new GameEvent(Block, "sab", listValues));
		}

		private void DisplayCorrection()
		{
			_displayState = EBlockAnswerDisplayState.AnswerDisplayed;

		    bool answerSuccess = _answerState == EAnswerState.Success;
			_answerIcon.SetState(answerSuccess);

			Tweener.Begin(_answerIcon.gameObject, 0.5f).Visible();

			// The field's background fades to fully transparent and its text fades to white, so
			// the answer reads beside the result icon.
			Color backColor = _answerField.targetGraphic.color;
		    Color textColor = _answerField.textComponent.color;
			Color toColor = backColor;
			toColor.a = 0;

			Tweener.Begin(_answerField.gameObject, 0.5f)
			       .AddInterpolator(new FloatInterpolator(0, 1, v =>
			       {
				       _answerField.targetGraphic.color = Color.Lerp(backColor, toColor, v);
			       }))
			       .AddInterpolator(new FloatInterpolator(0, 1, v => { _answerField.textComponent.color = Color.Lerp(textColor, Color.white, v); }))
			       .Smooth(true, true, 2f);

			// Only a wrong answer shows the correction panel with the expected text.
			if (answerSuccess)
				return;

			Tweener.Begin(_correctionContainer, 0.5f).Visible();
			_correctionIcon.SetState(true);
			_correctionText.text = GetValue(Model.ExpectedAnswer.GetText(), Model.ExpectedAnswerExpression);
		}

		public void SetInteractable(bool interactable)
		{
			_answerField.SetInteractable(interactable);

			// Once WebGLInput has been removed, SetInteractable(true) does not add it back.
			if (_answerField.transform.HasComponent<WebGLInput>())
				_answerField.transform.DestroyComponent<WebGLInput>();
		}

		private string GetValue(StringData data, StringData expression)
		{
			string value = data.Value;
			PlayerVariableUtils.TryOverrideString(ref value, Block, expression);

			return value;
		}

		private void ExitAnimation()
		{
			// Setting this state first makes later presses in GoToNextStep do nothing.
			_displayState = EBlockAnswerDisplayState.ExitAnimation;

			SetInteractable(false);
			_validateButton.SetInteractable(false);
			gameObject.DeactivateRaycast();

			const float duration = ANIM_DURATION;

			Tweener.Begin(gameObject, duration)
			       .Hidden()
			       .Smooth(true, true, 2f)
			       .SetCallback(TriggerOutput);
		}

		private void TriggerOutput()
		{
			Block.TriggerOutput((int) _answerState);
		}

		public override void Interrupt()
		{
			Destroy(gameObject);
		}
	}
}
