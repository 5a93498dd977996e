/*
 * Shows a badge on the attached UIMediaPreview and follows changes to the badge's image value. A
 * custom image is loaded as media. Otherwise any load is stopped and a default texture is shown,
 * chosen by the badge's key. A null badge leaves the image fully transparent.
 */
using SYDENOR.VTS.Medias;
using UnityEngine;

namespace SYDENOR.VTS.Badges
{
	[RequireComponent(typeof(UIMediaPreview))]
	public class UIBadgeImage : MonoBehaviour
	{
		private UIMediaPreview _image;

		private Badge _badge;

		UIMediaPreview Image => _image ?? (_image = GetComponent<UIMediaPreview>());

		public void SetBadge(Badge badge)
		{
			if (_badge == null)
				HideImage();

			// Unsubscribes from the previous badge before subscribing to the new one, so only one
			// badge drives this view.
			UnbindFromCurrentBadge();

			_badge = badge;

			if (badge == null)
			{
				HideImage();
				return;
			}

			badge.Image.OnValueChanged += Image_OnValueChanged;

			UpdateImage();
		}

		private void SetNotWon()
		{
			gameObject.SetOpacity(0.6f);
			Image.TargetImage.gameObject.SetOpacity(0.3f);
		}
		private void HideImage()
		{
			//	Prevent displaying the unknown image 

			Image.TargetImage.color = Color.clear;
		}

		void OnDestroy()
		{
			UnbindFromCurrentBadge();
		}

		private void UnbindFromCurrentBadge()
		{
			if (_badge != null)
			{
				_badge.Image.OnValueChanged -= Image_OnValueChanged;
				_badge = null;
			}
		}

		void Image_OnValueChanged(IObservableValue<string> sender, string oldValue, string newValue)
		{
			UpdateImage();
		}

		void UpdateImage()
		{
			// Undoes the transparent colour set by HideImage.
			Image.TargetImage.color = Color.white;
			if (_badge.UseCustomImage())
			{
				Image.SetMedia(_badge.Image.Value);
			}
			else
			{
				Image.StopLoad();
				Image.TargetImage.texture = BadgesAssets.GetDefaultBadgeImage(_badge.GetDefaultImageKey());
			}
		}

	}
}
