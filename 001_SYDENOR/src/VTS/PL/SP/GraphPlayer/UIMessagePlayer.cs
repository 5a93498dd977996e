/*
 * Shows a message block as a popup with an optional title, scrolling text, thumbnail image and a
 * validate button. OnInit binds the content and starts OpenAnimation, which waits for the label
 * layout, sizes the scroll area, then slides and fades the panel in and plays the voice-over. The
 * popup can be closed from the button, from ShortcutManager.UnfocusedEnter, or through Interrupt.
 * Closing stops sound, shrinks and fades the panel, and destroys it; except on interrupt, it also
 * fires output 0.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using TMPro;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIMessagePlayer : UIPlayerBlock<PlayerMessageBlock, MessageBlock>
	{
		[SerializeField]
		private GameObject _titleBar;
		[SerializeField]
		private TMP_Text _titleLabel;
		[SerializeField]
		private TMP_Text _messageLabel;
		[SerializeField]
		private ScrollRect _messageScroll;
		[SerializeField]
		private UIMediaDisplayer _miniatureImage;
		[SerializeField]
		private TMP_Text _validateLabel;
		[SerializeField]
		private Button _validateButton;

		const float CLOSED_SCALE = 0.85f;
		const float ANIM_DURATION = 0.3f;

		CanvasGroup _canvasGroup;
		SoundPlayer _sound;
		bool _closed;

		protected override void OnInit()
		{
			if (_vr)
			{
				var graphic = GetComponent<Graphic>();
				graphic.raycastTarget = false;
			}
			// Starts invisible and non-interactive; OpenAnimation enables raycasts once the layout
			// is known.
			_canvasGroup = GetComponent<CanvasGroup>();
			_canvasGroup.blocksRaycasts = false;
			_canvasGroup.alpha = 0f;
			
			_titleLabel.VariableTextBindOrHide(Model.Title, _titleBar);

			VTSPlayer.Instance.OverrideStyle(this, "message", Model.OverrideColors.Value, Model.MainColor.Value, Model.MainContentColor.Value);

			int minTextHeight = 24;         // Minimum panel height
			if (string.IsNullOrEmpty(Model.Image.Value))
			{
				_miniatureImage.gameObject.SetActive(false);
			}
			else
			{
				MediaElement imageMedia = MediaManager.Instance.GetMediaByPath(Model.Image.Value);
				// If the path resolves to no media, the image is left as is and the minimum height
				// stays at 24.
				if (imageMedia != null)
				{
					minTextHeight = 90;   // Minimum panel height when an image is displayed
					StartCoroutine(LoadImage(imageMedia));
				}
			}

			_messageLabel.VariableTextBind(Model.Content);

            if (string.IsNullOrEmpty(Model.ValidateButtonText.GetText().Value))
            {
				// Replace the whole label, because only the placeholder set by the translation is applied
				_validateLabel.text = Loc.Get("Continue").ToUpper();
			}
            else
            {
				_validateLabel.VariableTextBind(Model.ValidateButtonText);
			}
			_validateButton.AddListener(Close);

			StartCoroutine(OpenAnimation(minTextHeight));
		}
		IEnumerator OpenAnimation(int minTextHeight)
		{
			RectTransform labelRect = _messageLabel.rectTransform;
			// Polls for up to five frames until the label has a height, then waits one more frame
			// before measuring.
			for (int i = 0; i < 5 && labelRect.rect.height == 0; i++)
				yield return new WaitForEndOfFrame();   // Wait for layout
			yield return new WaitForEndOfFrame();

			_canvasGroup.blocksRaycasts = true;

			float canvasHeight = GetComponentInParent<CanvasScaler>().referenceResolution.y;

			// Set message text min height
			canvasHeight = Mathf.Min(canvasHeight * 0.6f, canvasHeight - 190f);
			float messageHeight = Mathf.Clamp(labelRect.rect.height, minTextHeight, canvasHeight);
			_messageScroll.GetComponent<LayoutElement>().minHeight = messageHeight;

			_messageScroll.verticalNormalizedPosition = 1f;

			_sound = new GameObject("SoundPlayer").AddComponent<SoundPlayer>();
			_sound.Init(this);

			// Starts 20 units low and slides up to the origin while fading in.
			transform.localPosition = new Vector3(0f, -20f, 0f);
			Tweener.Begin(gameObject, ANIM_DURATION).Position(Vector3.zero).Visible().Smooth(true).SetCallback(OnOpenEnd);
		}
		void OnOpenEnd()
		{
			// Skips the voice-over if the popup was closed during the open animation.
			if(!_closed)
				VoiceOverPlayer.PlayVoice(gameObject, Model.Content, Model.SpeakerID);
		}
		IEnumerator LoadImage(MediaElement imageMedia)
		{
			yield return _miniatureImage.Load(imageMedia);
			// Uses black as a placeholder when the media produced neither a texture nor bytes.
			_miniatureImage.RawImage.color = imageMedia.texture == null && imageMedia.bytes == null ? Color.black : Color.white;
        }
        private void Update()
        {
			if (ShortcutManager.UnfocusedEnter)
				Close();
		}
        public override void Interrupt()
		{
			CloseWithAnim(false);
		}
        void Close()
        {
			CloseWithAnim(true);
        }
		void CloseWithAnim(bool triggerOutput)
		{
			// _closed makes closing one-shot, so Update calling Close on repeated frames, or a
			// later Interrupt, starts no second tween.
			if (!_closed)
			{
				if (_sound != null)
					_sound.Interrupt(false);
				var soundComp = gameObject.GetComponent<VoiceOverPlayer>();
				if (soundComp != null)
					soundComp.StopSound();
				_closed = true;
				Tweener.Begin(gameObject, ANIM_DURATION).Scale(CLOSED_SCALE).Hidden().Smooth(true).SetCallback(() =>
				{
					Destroy(gameObject);
					if (triggerOutput)
						Block.TriggerOutput(0);
				});
			}
		}

	}
}
