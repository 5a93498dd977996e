/*
 * Shows a ProjectScenery's background and foreground media on renderers, and on right-eye
 * renderers as well for 360 VR sceneries. Init records each renderer's starting texture, gives the
 * renderer its own material, and then assigns media by path through MediaManager. An already
 * loaded texture is applied at once, and an unloaded one is loaded by coroutine and applied when
 * ready. A path with no media falls back to the recorded texture, or hides the renderer when there
 * is none.
 */
using System.Collections;
using System.Collections.Generic;
using SYDENOR.VTS.Medias;
using UnityEngine;

namespace SYDENOR.VTS.Sceneries
{
	public class ProjectSceneryContainer : MonoBehaviour
	{
		[SerializeField] private Renderer _background;
		[SerializeField] private Renderer _foreground;
		[SerializeField] private Renderer _backgroundRightEyeVR;
		[SerializeField] private Renderer _foregroundRightEyeVR;

		/// <summary>
		/// Holds only renderers that started with a main texture. Dictionary.Add throws on a
		/// duplicate key, so Init can run only once per container.
		/// </summary>
		private Dictionary<Renderer, Texture> _defaultTextures = new Dictionary<Renderer, Texture>();

		private ProjectScenery _scenery;

		public void Init(ProjectScenery scenery)
		{
			_scenery = scenery;

			InitRenderer(_background);
			InitRenderer(_foreground);
			UpdateBackground();
			UpdateForeground();

			if (scenery.Config.Type.Value == ESceneryType.Scenery360VR)
			{
				InitRenderer(_backgroundRightEyeVR);
				InitRenderer(_foregroundRightEyeVR);
				// The right-eye renderers are set only here; UpdateBackground and UpdateForeground
				// change just the left-eye ones.
				SetMedia(_backgroundRightEyeVR, _scenery.BackgroundMediaRightEyeVR.Value);
				SetMedia(_foregroundRightEyeVR, _scenery.ForegroundMediaRightEyeVR.Value);
			}
		}

		private void InitRenderer(Renderer renderer)
		{
			if (renderer != null)
			{
				if (renderer.material.mainTexture != null)
				{
					_defaultTextures.Add(renderer, renderer.material.mainTexture);
				}
				// Texture changes made by SetMedia go to this copied material rather than to the
				// one the renderer started with.
				renderer.material = new Material(renderer.material);
			}
		}

		public void UpdateBackground()
		{
			SetMedia(_background, _scenery.BackgroundMedia.Value);
		}

		public void UpdateForeground()
		{
			SetMedia(_foreground, _scenery.ForegroundMedia.Value);
		}



		private void SetMedia(Renderer renderer, string mediaPath)
		{
			MediaElement media = MediaManager.Instance.GetMediaByPath(mediaPath);

			if (media != null)
			{
				if (media.texture != null)
				{
					renderer.gameObject.SetActive(true);
					renderer.material.mainTexture = media.texture;
				}
				else
				{
					// The renderer keeps its current texture and active state until loading
					// finishes.
					StartCoroutine(LoadAndSetMedia(renderer, media));
				}
			}
			else
			{
				if (_defaultTextures.TryGetValue(renderer, out Texture defaultTexture))
				{
					renderer.gameObject.SetActive(true);
					renderer.material.mainTexture = defaultTexture;
				}
				else
				{
					renderer.gameObject.SetActive(false);
				}
			}
		}

		private IEnumerator LoadAndSetMedia(Renderer renderer, MediaElement media)
		{
			yield return MediaManager.Instance.LoadMedia(media);
			// If loading leaves no texture, the renderer is left unchanged.
			if (media.texture != null)
			{
				renderer.gameObject.SetActive(true);
				renderer.material.mainTexture = media.texture;
			}
		}
	}
}
