/*
 * Presents a true/false statement, optionally with a sound, image, movie or PDF media, and turns
 * the player's choice into scores, a SCORM interaction and a game event. No correct answer is
 * stored: the good side is the one whose score list sums higher, and sums that are equal mark
 * neither side. Clicking True or False leads to ShowComments, which either closes or marks the
 * buttons and reveals a comment before Continue closes. CloseWithAnim runs once, then destroys the
 * panel and fires output 0 for True or single-output blocks, otherwise output 1.
 */
using System.Collections;
using SYDENOR.UIStyle;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;

using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class UITrueFalsePlayer : UIPlayerBlock<PlayerTrueFalseBlock, TrueFalseBlock>
	{
		[SerializeField]
		private GameObject _mainPanel;
		[SerializeField]
		private GameObject _contentPanel;
		[SerializeField]
		private Transform _fullScreenPanel;

		[Header("Media")]
		[SerializeField]
		private GameObject _mediaPanel;
		[SerializeField]
		private RawImage _mediaImage;
		[SerializeField]
		private AspectRatioFitter _mediaRatioFitter;
		[SerializeField]
		private UIMediaDisplayer _mediaDisplayer;
		[SerializeField]
		private Button _restartSound;
		[SerializeField]
		private Button _eyeButton;
		[SerializeField]
		private GameObject _iconEyesPanel;
		[SerializeField]
		private Button _playVideoButton;

		[Header("Proposition")]
		[SerializeField]
		private GameObject _propPanel;
		[SerializeField]
		private TMP_Text _titleLabel;
		[SerializeField]
		private TMP_Text _contentLabel;
		[SerializeField]
		private ScrollRect _scrollRect;

		[Header("Answer")]
		[SerializeField]
		private TMP_Text _titleAnswer;
		[SerializeField]
		private GameObject _answerPanel;
		[SerializeField]
		private TMP_Text _answerLabel;

		[Header("Buttons")]
		[SerializeField]
		private Button _trueButton;
		[SerializeField]
		private Button _falseButton;
		[SerializeField]
		private Image _imageBtTrue;
		[SerializeField]
		private Image _imageBtFalse;
		[SerializeField]
		private Image _iconBtTrue;
		[SerializeField]
		private Image _iconBtFalse;
		[SerializeField]
		private Button _continueButton;

		private const float ANIM_DURATION = 0.3f;

		private CanvasGroup _canvasGroup;
		/// <summary>
		/// Set when closing starts, so Continue, Interrupt and automatic closes fire the output
		/// only once. It also skips the voice-over if the panel closed before its fade-in ended.
		/// </summary>
		private bool _closed;

		/// <summary>
		/// Also forced to true when there is nothing to show, so that automatic close takes output
		/// 0 without adding scores.
		/// </summary>
		private bool _answer;
		private bool _goodAnswer;
		private MediaElement _media;
		private bool _displayMedia;

		protected override void OnInit()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			_canvasGroup.blocksRaycasts = true;
			_canvasGroup.alpha = 0f;

			_trueButton.AddListener(CloseTrue);
			_falseButton.AddListener(CloseFalse);
			_continueButton.AddListener(CloseWithAnim);
			_restartSound.AddListener(RestartSound);

			_titleLabel.SetTextOrPlaceholder(_project.TrueFalseTitleText, "TrueOrFalse");

			// An empty path or an unknown media leaves _displayMedia false, and the media panel is
			// hidden further down.
			if (!string.IsNullOrEmpty(Model.Media.Value))
			{
				_media = MediaManager.Instance.GetMediaByPath(Model.Media.Value);
				if (_media != null)
				{
					_displayMedia = true;
					if (_media.Type == EMediaType.Sound)
					{
						_mediaImage.enabled = false;
						// A sound hides the image and is paused once loaded. OnOpenEnd stops it
						// again after the fade-in, and RestartSound replays it from the start.
						_mediaDisplayer.Load(_media, () => { _mediaDisplayer.ProgressionPanel.Pause(); }, true, false, true,
							true, 0.8f);
					}
					else if (_media.Type == EMediaType.PDF)
					{
						// No texture is loaded for a PDF, so the panel keeps a fixed 1.5 ratio.
						_mediaRatioFitter.aspectRatio = 1.5f;
					}
					else if (_media.Type == EMediaType.Image || _media.Type == EMediaType.Movie)
					{
						_mediaImage.enabled = true;
						StartCoroutine(InitMainMedia());
					}
				}
			}

			_contentLabel.VariableTextBindOrHide(Model.Content, _contentLabel.gameObject);

			// This tests the text actually displayed. With neither text nor media the panel closes
			// before its fade-in; with only non-sound media the media fills the screen.
			if (string.IsNullOrEmpty(_contentLabel.text))
			{
				if (!_displayMedia)
				{
					_answer = true;
					CloseWithAnim();
					return;
				}

				if (_media.Type != EMediaType.Sound)
				{
					_contentPanel.SetActive(false);
					_propPanel.transform.SetParent(_fullScreenPanel);
					_answerPanel.transform.SetParent(_fullScreenPanel);
					_titleLabel.gameObject.SetActive(false);
					_contentLabel.gameObject.SetActive(false);
					_mainPanel.GetComponent<AspectRatioFitter>().enabled = false;
					_mainPanel.transform.GetComponent<RectTransform>().offsetMax = Vector2.zero;
					_mainPanel.transform.GetComponent<RectTransform>().offsetMin = Vector2.zero;
					_mediaPanel.transform.GetChild(0).GetComponent<VerticalLayoutGroup>().padding = new RectOffset(0, 0, 0, 0);
					_eyeButton.gameObject.SetActive(false);
				}
			}

			_scrollRect.normalizedPosition = new Vector2(0, 1);

			_mediaPanel.SetActive(_displayMedia);

			Tweener.Begin(gameObject, ANIM_DURATION)
			       .Visible()
			       .Smooth(true, true, 2f)
			       .SetCallback(OnOpenEnd);
		}

		private IEnumerator InitMainMedia()
		{
			Texture texture = _mediaDisplayer.RawImage.texture;

			if (_media.Type == EMediaType.Movie)
			{
				yield return MediaManager.Instance.LoadPreview(_media);
				texture = _media.preview;
				_mediaDisplayer.SetImage(texture);
			}
			else
			{
				yield return MediaManager.Instance.LoadMedia(_media);
				_mediaDisplayer.SetImage(_media);
				texture = _mediaDisplayer.RawImage.texture;
			}

			if (texture != null)
			{
				// This checks every language, while the empty-content test above checks only the
				// displayed text.
				bool hasContent = !Model.Content.IsEmptyForAllLanguages();
				// A movie always gets the play button. An image gets the eye button only with
				// AllowZoom and some content, because the full-screen layout hides the eye button.
				if (hasContent || _media.Type == EMediaType.Movie)
				{
					Button showFullscreenButton = null;
					if (_media.Type == EMediaType.Movie)
						showFullscreenButton = _playVideoButton;
					else if (Model.AllowZoom && _media.Type == EMediaType.Image)
						showFullscreenButton = _eyeButton;

					if (showFullscreenButton != null)
					{
						showFullscreenButton.gameObject.SetActive(true);
						showFullscreenButton.AddListener(() => { ShowFullscreenMedia(_media); });
					}
				}

				// The eye icon variant follows the ratio. A 1920x1080 image (1.78) uses child 0,
				// 800x200 (4.0) uses child 1 and 200x800 (0.25) uses child 2.
				float imageRatio = ((float) texture.width) / texture.height;
				_mediaRatioFitter.aspectRatio = imageRatio;
				if (Model.AllowZoom && hasContent && _media.Type == EMediaType.Image)
				{
					int iconEyePart = 0;
					if (imageRatio >= 4)
						iconEyePart = 1;
					else if (imageRatio <= 0.3)
						iconEyePart = 2;
					_iconEyesPanel.transform.GetChild(iconEyePart).gameObject.SetActive(true);
				}
			}
		}

		private void RestartSound()
		{
			_mediaDisplayer.ProgressionPanel.Stop();
			_mediaDisplayer.ProgressionPanel.Play();
		}

		private void OnOpenEnd()
		{
			if (!_closed)
				VoiceOverPlayer.PlayVoice(gameObject, Model.Content, Model.VoiceOverID);

			if (_media != null && _media.Type == EMediaType.Sound)
			{
				_mediaDisplayer.ProgressionPanel.Stop();
			}
		}

		public override void Interrupt()
		{
			CloseWithAnim();
		}

		private void CloseTrue()
		{
			_answer = true;
			OnClickValidate();
		}

		private void CloseFalse()
		{
			_answer = false;
			OnClickValidate();
		}

		private void OnClickValidate()
		{
            VTSEngine engine = VTSEngine.Instance;
			Scenario sc = engine.Scenario;

			// Example: true scores summing 5 against false scores summing 2 make True the good
			// answer. Equal sums give sameScore, so neither side is marked right or wrong.
			ListData listDataTrue = Model.TrueScoresList;
			int totalTrueScore = ScoreData.GetScoreSum(sc, listDataTrue);

			ListData listDataFalse = Model.FalseScoresList;
			int totalFalseScore = ScoreData.GetScoreSum(sc, listDataFalse);

			_goodAnswer = totalTrueScore >= totalFalseScore;

			_sim.CurrentGame.AddSkillScores(_answer ? listDataTrue : listDataFalse);

			_sim.CurrentGame.AddScormInteraction(Block, _answer ? listDataTrue : listDataFalse, "-", _answer ? "TRUE" : "FALSE", "TRUE-FALSE: " + _titleLabel.text, EInteractionType.choice);

			_sim.AddGameEvent(new GameEvent(Block, "tf", new object[] { _answer ? 1 : 0 }));

			// Removing the listeners keeps a second click from adding scores and events again.
			_trueButton.onClick.RemoveAllListeners();
			_falseButton.onClick.RemoveAllListeners();

			ShowComments(totalTrueScore, totalFalseScore);
		}

		private void ShowComments(int totalTrueScore, int totalFalseScore)
		{
			bool sameScore = totalFalseScore == totalTrueScore;
			_sim.PlayScore(_mainPanel.transform.position, _answer ? totalTrueScore : totalFalseScore);

			// Both buttons lose their background image: the unchosen one's Image is disabled and
			// the chosen one's is made clear. The chosen button also stops reacting.
			if (Model.ShowAnswers)
			{
				(!_answer ? _trueButton : _falseButton).GetComponent<Image>().enabled = false;
				(_answer ? _trueButton : _falseButton).GetComponent<UISelectableStyle>().enabled = false;
				(_answer ? _trueButton : _falseButton).GetComponent<Button>().enabled = false;
				(_answer ? _trueButton : _falseButton).GetComponent<Image>().color = Color.clear;

				if (sameScore)
				{
					(_answer ? _falseButton : _trueButton).gameObject.SetOpacity(ANIM_DURATION);
				}
				else
				{
					(_answer ? _imageBtTrue : _imageBtFalse).color = _goodAnswer == _answer ? Color.green : Color.red;
					(_answer ? _iconBtTrue : _iconBtFalse).color = _goodAnswer == _answer ? Color.green : Color.red;
					(_answer ? _falseButton : _trueButton).gameObject.SetOpacity(0.4f);
				}
			}
			else
			{
				CloseWithAnim();
				return;
			}

			TextModel comment = _answer ? Model.TrueComment : Model.FalseComment;
			// With no comment to show and equal scores, this tween of twice ANIM_DURATION (0.6 s)
			// only serves as a delay before closing.
			if (comment.IsEmptyForAllLanguages() && (!Model.ShowAnswers || sameScore))
			{
				Tweener.Begin(_propPanel, (ANIM_DURATION * 2))
					   .SetCallback(() => { CloseWithAnim(); });
				return;
			}

			if (sameScore)
			{
				_titleAnswer.gameObject.SetActive(false);
			}
			else
			{
				// The localized verdict is appended to whatever text the title already holds.
				_titleAnswer.text += Loc.Get(_goodAnswer == _answer ? "CorrectAnswer" : "WrongAnswer");
			}

			
			_answerLabel.VariableTextBindOrHide(comment, _answerLabel.gameObject);
			// The statement fades out. The answer panel is then enabled and laid out, the scroll
			// view is moved to the bottom, and both panels fade in over 0.9 s.
			Tweener.Begin(_propPanel, ANIM_DURATION)
			       .Smooth(true, true, 2f)
			       .Hidden()
			       .SetCallback(() =>
			       {
				       _answerPanel.SetActive(true);
				       // The canvases are rebuilt first so that the scroll content includes the
				       // newly enabled answer panel before it scrolls to the bottom.
				       Canvas.ForceUpdateCanvases();
				       _scrollRect.normalizedPosition = new Vector2(0, 0);

						_answerPanel.gameObject.SetTransparent();
				       
				       Tweener.Begin(_propPanel, (ANIM_DURATION *3))
						      .Smooth(true, true, 2f)
						      .Visible();
				       Tweener.Begin(_answerPanel, (ANIM_DURATION *3))
						      .Smooth(true, true, 2f)
						      .Visible();
			       });
		}

		private void CloseWithAnim()
		{
			if (!_closed)
			{
				_closed = true;
				Tweener.Begin(gameObject, ANIM_DURATION)
				       .Hidden()
				       .Smooth(true, true, 2f)
				       .SetCallback(() =>
				       {
					       Destroy(gameObject);
					       // Interrupt also reaches this point, using whatever _answer holds:
					       // false unless a button was clicked or the panel had nothing to show.
					       if (Model.SingleOutput || _answer)
						       Block.TriggerOutput(0);
					       else
						       Block.TriggerOutput(1);
				       });
			}
		}
	}//End of Class
}//End of NameSpace
