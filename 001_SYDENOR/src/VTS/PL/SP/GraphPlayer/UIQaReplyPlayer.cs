/*
 * One reply row of a Q&A block: a selection toggle plus an optional voice-preview button.
 * UIQaPlayer.CurrentVoicePlayer is shared by all rows, so at most one preview runs at a time.
 * Selection changes are relayed through OnSelectionChanged, and any running preview stops when a
 * row's selection changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class UIQaReplyPlayer : MonoBehaviour
	{
		#region Fields

		[SerializeField]
		private TMP_Text _text = null;
		[SerializeField]
		private Toggle _toggle = null;
		
		[SerializeField]
		private Button _voiceButton = null;
		[SerializeField]
		private Image _voiceProgressFill = null;
		[SerializeField]
		private GameObject _voiceParent = null;
		[SerializeField]
		private GameObject _voiceBackground = null;
		[SerializeField]
		private GameObject _voiceErrorBackgroud = null;
		[SerializeField]
		private GameObject _voicePlayIcon = null;
		[SerializeField]
		private GameObject _voiceStopIcon = null;

		private ScenarioMain _scenarioMain = null;
		private UIQaPlayer _qaPlayer = null;
		private bool _selected = false;
		private Coroutine _voicePreviewRoutine = null;

		/// <summary>
		/// Raised with the reply and its new state each time Selected actually changes.
		/// </summary>
		public event System.Action<QaReplyInfo, bool> OnSelectionChanged = (a, b) => { };

		#endregion

		#region Properties

		public Toggle Toggle { get { return _toggle; } }
		public QaReplyInfo ReplyInfo { get; private set; }
		/// <summary>
		/// Setting the toggle fires its listener, which assigns the same value again. The equality
		/// check stops that from recursing.
		/// </summary>
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				if (_selected != value)
				{
					_selected = value;
					Toggle.isOn = value;
					if (_qaPlayer.CurrentVoicePlayer != null)
					{
						_qaPlayer.CurrentVoicePlayer.StopVoicePreview();
					}

					OnSelectionChanged(ReplyInfo, value);
				}
			}
		}

		#endregion

		#region Public methods

		public void Init(UIQaPlayer qaPlayer, QaReplyInfo replyInfo, bool selected, bool vr)
		{
			_qaPlayer = qaPlayer;
			ReplyInfo = replyInfo;
			// Runs before the toggle listener is attached and needs _qaPlayer already set. An
			// initially selected reply raises OnSelectionChanged here, because _selected starts
			// false.
			Selected = selected;
			
			_scenarioMain = Singleton<ScenarioMain>.Instance;
			
			Toggle.AddListener((bool newState) => { Selected = newState; });
			Toggle.interactable = ReplyInfo.CanBeSelected();

			_voiceButton.AddListener(OnVoicePreviewClick);

			_text.text = replyInfo.Text;

			if (!AppInfos.useControllerInput && vr)
			{
				// Touch-style VR input gets a toggle moved to the top-left and sized to 42 by 42.
				Anchor.SetTopLeft(_toggle.transform, true, true);
				_toggle.GetComponent<RectTransform>().sizeDelta = new Vector2(42f, 42f);
			}

			InitializeVoicePreview();
		}

		/// <summary>
		/// Hides the preview when the project disables it. Otherwise it shows the button when the
		/// voice exists (always on WebGL), and in the editor shows a disabled button with an error
		/// background.
		/// </summary>
		private void InitializeVoicePreview()
        {
			if (!_scenarioMain.Project.EnableVoicePreview.Value)
			{
				_voiceParent.SetActive(false);
				return;
			}

			if (AppInfos.WebGL || _scenarioMain.VoiceExists(ReplyInfo.Model.SpeakerID.Value, ReplyInfo.Model.Question.GetSpeech()))
            {
				SetVoiceButtonActive();
				SetVoiceButtonInteractable(true);
			}
            else if (VTSInfos.Editor)
            {
				SetVoiceButtonActive();
				SetVoiceButtonInteractable(false);
            }
            else
            {
				_voiceParent.SetActive(false);
			}
        }

		private void SetVoiceButtonActive()
        {
			_voiceParent.SetActive(true);
			_voiceButton.interactable = true;
			_voicePlayIcon.SetActive(true);
			_voiceStopIcon.SetActive(false);
			_voiceProgressFill.gameObject.SetActive(false);
		}

		private void SetVoiceButtonInteractable(bool isInteractable)
        {
			_voiceButton.GetComponent<CanvasGroup>().interactable = isInteractable;
			_voiceBackground.SetActive(isInteractable);
			_voiceErrorBackgroud.SetActive(!isInteractable);
			// The tooltip is enabled only on the disabled button.
			_voiceButton.GetComponent<UITooltipTrigger>().enabled = !isInteractable;
        }

		/// <summary>
		/// Clicking the row that is playing stops it. Clicking another row stops that row and
		/// starts this one.
		/// </summary>
		private void OnVoicePreviewClick()
		{
			bool isAnotherVoicePlayerPlaying = _qaPlayer.CurrentVoicePlayer != this;

			if (_qaPlayer.CurrentVoicePlayer != null)
			{
				_qaPlayer.CurrentVoicePlayer.StopVoicePreview();
            }

            if (isAnotherVoicePlayerPlaying)
            {
				_qaPlayer.CurrentVoicePlayer = this;
				_voicePreviewRoutine = StartCoroutine(StartVoicePreview());
            }
		}

		/// <summary>
		/// The fill advances only while the scenario is not paused and not on WebGL. For example,
		/// after one second of a four-second clip it reads 0.25.
		/// </summary>
		private System.Collections.IEnumerator StartVoicePreview()
		{
			yield return StartCoroutine(_scenarioMain.PlayVoice(ReplyInfo.Model.Question, ReplyInfo.Model.SpeakerID.Value));

			AudioSource audioSource = _scenarioMain.VoiceAudioSource;
			if (audioSource.clip != null)
			{
                SetVoiceButtonPlayable(false);
				float duration = audioSource.clip.length;
				float timer = 0.0f;
				while (audioSource.isPlaying)
				{
                    if (!AppInfos.WebGL && !_scenarioMain.Paused)
                    {
						_voiceProgressFill.fillAmount = timer / duration;
						timer += Time.deltaTime;
					}
					yield return null;
				}
                SetVoiceButtonPlayable(true);
			}
            else
            {
				// With no clip loaded the button is disabled.
				_voiceButton.interactable = false;
			}

            _qaPlayer.CurrentVoicePlayer = null;
		}

		/// <summary>
		/// Clears the shared current player so the next click starts a new preview.
		/// </summary>
		public void StopVoicePreview()
        {
			VTSEngine.StopSound();
			StopCoroutine(_voicePreviewRoutine);
			SetVoiceButtonPlayable(true);
			_qaPlayer.CurrentVoicePlayer = null;
		}

		private void SetVoiceButtonPlayable(bool isPlayable)
        {
			_voicePlayIcon.SetActive(isPlayable);
			_voiceStopIcon.SetActive(!isPlayable);
			_voiceProgressFill.gameObject.SetActive(!isPlayable);
		}

		/// <summary>
		/// Replies that cannot be selected stay non-interactive whatever is passed.
		/// </summary>
		public void SetInteractable(bool interactable)
		{
			Toggle.interactable = interactable && ReplyInfo.CanBeSelected();
		}

		#endregion
	}
}
