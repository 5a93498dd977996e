/*
 * Shows one quiz choice as a list row, a grid cell or a reorderable item. A sibling list-item
 * component, either selectable or draggable, calls Init and then OnItemChanged whenever its item
 * changes. OnItemChanged sets the text and score and loads any media into the media displayer.
 * After validation the item shows good or wrong feedback. Media playback and the enlarge window
 * are reported to listeners through OnMediaAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.Medias;

#pragma warning disable CS0618

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class UIPlayerQuizChoice : MonoBehaviour
	{
		#region Fields

		/// <summary>
		/// Raised with the current choice when its sound starts playing, and with null when a media
		/// is opened enlarged.
		/// </summary>
		public event Action<QuizChoice> OnMediaAction = (a) => { };

		[SerializeField]
		private TMP_Text _text = null;

		[SerializeField]
		private GameObject _goodAnswer = null;
		[SerializeField]
		private GameObject _wrongAnswer = null;

		#region List without media

		[Header("List No Media")]

		[SerializeField]
		private GameObject _icon = null;

		#endregion

		#region Media

		[Header("Media")]

		[SerializeField]
		private GameObject _mediaContainer = null;
		[SerializeField]
		private UIMediaDisplayer _mediaDisplayer = null;

		#region Enlarge button

		[Header("EnlargeButton")]

		[SerializeField]
		private Button _enlargeButton = null;
		[SerializeField]
		private Image _enlargeButtonIcon = null;
		[SerializeField]
		private Sprite _enlargeIconPlay = null;
		[SerializeField]
		private Sprite _enlargeIconEye = null;

		#endregion

		#endregion

		#region Grid

		[Header("Grid")]

		[SerializeField]
		private GameObject _textContainer = null;

		#endregion

		/// <summary>
		/// The sibling component that holds the choice item; it must also implement
		/// IPlayerQuizChoiceObservableItem.
		/// </summary>
		private UIObservableListItem<QuizChoice> _observableItem = null;
		/// <summary>
		/// Enlarged media window. It is parented under the UIQuizPlayer rather than this item, so
		/// it is tracked here for closing and destruction.
		/// </summary>
		private UIMediaDisplayerWindow _displayerWindow = null;

		#endregion

		#region Properties

		public QuizBlock Quiz { get; private set; } = null;
		public Toggle UsedToggle { get; set; } = null;
		public int ModelIndex { get; private set; } = -1;
		public bool VR { get; private set; } = false;
		public GameObject Icon { get { return _icon; } }
		public QuizChoice Item { get { return _observableItem.Item; } }
		public int Index { get { return _observableItem.Index; } }
		public int TotalScore { get; private set; } = 0;
		/// <summary>
		/// Selectable items report their toggle state; draggable items report the list item's own
		/// selection.
		/// </summary>
		public bool Selected
		{
			get
			{
				if (_observableItem is UIPlayerQuizChoiceSelectable)
				{
					return UsedToggle.isOn;
				}
				else
				{
					return _observableItem.Selected;
				}
			}
		}

		public bool Dragging
		{
			get
			{
				return _observableItem is UIPlayerQuizChoiceDraggable draggable && draggable.Dragging;
			}
		}

		#endregion

		#region Init

		/// <summary>
		/// UsedToggle is assigned by the sibling's Init, which Init(quiz) calls first, so the
		/// toggle exists by the time the group and listener are attached.
		/// </summary>
		public void Init(QuizBlock quiz, ToggleGroup toggleGroup, UnityAction<bool> onToggle)
		{
			Init(quiz);

			if (UsedToggle != null)
			{
				UsedToggle.group = toggleGroup;
				UsedToggle.AddListener(onToggle);
			}
		}

		public void Init(QuizBlock quiz)
		{
			_observableItem = GetComponent<UIObservableListItem<QuizChoice>>();
			(_observableItem as IPlayerQuizChoiceObservableItem).Init(this);

			Quiz = quiz;
			VR = Singleton<ScenarioMain>.Instance.VR;
			_goodAnswer.SetActive(false);
			_wrongAnswer.SetActive(false);
			HideEnlargeButtons();

			if (_mediaDisplayer && _mediaDisplayer.ProgressionPanel)
			{
				_mediaDisplayer.ProgressionPanel.OnStateChanged += OnProgressionPanelStateChanged;
			}
		}

		/// <summary>
		/// ModelIndex is the choice's position in the authored list, not its displayed position;
		/// reorder checks depend on this.
		/// </summary>
		public void OnItemChanged()
		{
			ModelIndex = Quiz.Choices.IndexOf(Item);
			TotalScore = ScoreData.GetScoreSum(VTSEngine.Instance.Scenario, Item.Scores);

			if (Quiz.Display != EQuizDisplay.Grid)
			{
				_text.VariableTextBind(Item.Text);
			}

			bool hasMedia;
			MediaElement media = null;
			bool loadPreview = true;
			// Plain list display never looks up media, so hasMedia stays false.
			if (Quiz.Display != EQuizDisplay.List)
			{
				media = PersistentSingleton<MediaManager>.Instance.GetMediaByPath(Item.Media.Value);
				// Grids of up to six image choices load the full image rather than a preview.
				if (Quiz.GridDisplay && Quiz.Choices.Count <= 6 && media != null && media.Type == EMediaType.Image)
				{
					loadPreview = false;
				}
			}

			hasMedia = media != null && media.Type != EMediaType.None;
			if (_mediaContainer != null)
			{
				_mediaContainer.SetActive(hasMedia);
			}

			if (hasMedia)
			{
				StartCoroutine(InitMedia(loadPreview, media));
			}

			if (Quiz.GridDisplay)
			{
				// The text container is shown only in GridWithText mode with non-empty text.
				// Without media it fills the whole cell.
				if (Quiz.Display == EQuizDisplay.GridWithText && !string.IsNullOrEmpty(_text.text))
				{
					_textContainer.SetActive(true);

					if (!hasMedia)
					{
						_textContainer.transform.FitParentRect();
					}
				}
				else
				{
					_textContainer.SetActive(false);
				}
			}
		}

		#endregion

		#region Medias

		private IEnumerator InitMedia(bool loadPreview, MediaElement media)
		{
			_mediaDisplayer.PlayWhenReady = false;
			_mediaDisplayer.OnlyShowPreview = loadPreview;
			yield return _mediaDisplayer.Load(media);
			_mediaDisplayer.GetParentGameObject().SetActive(Quiz.Display != EQuizDisplay.List);
			_mediaDisplayer.ProgressionPanel.SetActive(media.Type == EMediaType.Sound);
			// Sounds never get the enlarge button. Movies always do, other media only when
			// AllowZoom is set, and VR never does.
			bool canZoom = !VR && media.Type != EMediaType.Sound && (media.Type == EMediaType.Movie || Quiz.AllowZoom.Value);
			_enlargeButton?.SetActive(canZoom);
			if (canZoom)
			{
				SetEnlargeButtonIcon(media.Type);
				// Handlers from earlier item changes are cleared, so the button only enlarges the
				// current media.
				_enlargeButton?.onClick.RemoveAllListeners();
				_enlargeButton?.AddListener(() => { Enlarge(media); });
			}
		}

		private void OnProgressionPanelStateChanged(UIProgressionPanel.EState state)
        {
            if (state == UIProgressionPanel.EState.Play)
            {
				OnMediaAction(Item);
            }
        }

		private void SetEnlargeButtonIcon(EMediaType type)
		{
			if (type == EMediaType.Movie)
			{
				_enlargeButtonIcon.sprite = _enlargeIconPlay;
			}
			else
			{
				_enlargeButtonIcon.sprite = _enlargeIconEye;
			}
		}

		public void HideEnlargeButtons()
		{
			_enlargeButton?.SetActive(false);
		}

		/// <summary>
		/// The null event lets listeners react to an enlarge, which has no choice attached.
		/// </summary>
		private void Enlarge(MediaElement media)
		{
			OnMediaAction(null);
			
			_displayerWindow = Prefabs.Instantiate<UIMediaDisplayerWindow>();
			GetComponentInParent<UIQuizPlayer>().transform.AddChildNormalized(_displayerWindow);
			_displayerWindow.transform.FitParentRect();
			_displayerWindow.Init(media);
		}

		/// <summary>
		/// Stops inline playback and closes any enlarged window.
		/// </summary>
		public void StopMedia()
		{
			_mediaDisplayer?.ProgressionPanel?.Stop();
			if (_displayerWindow != null)
			{
				_displayerWindow.Close();
			}
		}

		#endregion

		#region Display actions

		/// <summary>
		/// Hides media controls so the feedback stays on screen, and returns the shown object to
		/// the caller.
		/// </summary>
		public GameObject ShowAnswer(bool success)
		{
			HideEnlargeButtons();
			if (_mediaDisplayer != null && _mediaDisplayer.ProgressionPanel != null)
			{
				_mediaDisplayer.ProgressionPanel.SetActive(false);
			}
			
			GameObject feedback = success ? _goodAnswer : _wrongAnswer;
			feedback.SetActive(true);
			return feedback;
		}

		public void StopDrag()
        {
			UIPlayerQuizChoiceDraggable draggable = _observableItem as UIPlayerQuizChoiceDraggable;
			if (draggable != null)
			{
				draggable.StopDrag();
            }
        }

		public void OnQuizValidated()
        {
			(_observableItem as IPlayerQuizChoiceObservableItem).OnQuizValidated();
        }

		/// <summary>
		/// The window lives under another parent, so it would outlive this item unless destroyed
		/// here.
		/// </summary>
		private void OnDestroy()
		{
			if (_displayerWindow != null)
			{
				Destroy(_displayerWindow.gameObject);
			}
		}

		#endregion
	}
}
