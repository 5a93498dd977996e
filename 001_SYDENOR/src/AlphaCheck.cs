/*
 * Filters UI raycasts on a Graphic by the alpha of the texture pixel under the control position,
 * so clicks on see-through parts of a RawImage texture or Image sprite pass through.
 * IsRaycastLocationValid maps the pointer into the unrotated rect and then into texture pixels. It
 * accepts only pixels with alpha above 0.001, and it accepts every point when there is no readable
 * Texture2D.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	[RequireComponent(typeof(Graphic))]
	public class AlphaCheck : MonoBehaviour, ICanvasRaycastFilter
	{
		private Graphic _targetGraphic;

		void Start()
		{
			this._targetGraphic = GetComponent<Graphic>();
		}

		/// <summary>
		/// The z rotation is zeroed while the world rect is measured and is put back before
		/// returning. The pointer is rotated by minus that angle around the rect centre, so a
		/// rotated graphic is sampled as if it were upright.
		/// </summary>
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			var tex = this.GetTexture2D();
			if (tex == null || !tex.isReadable)
				return true;

			var euler = this._targetGraphic.rectTransform.eulerAngles;
			var angle = euler.z;
			this._targetGraphic.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
			var rect = this._targetGraphic.rectTransform.GetWorldRect();

			Vector2 pos = eventCamera != null ? (Vector2)eventCamera.ScreenToWorldPoint(InputManager.ControlPos) : InputManager.ControlPos;

			pos -= rect.center;

			float cos = Mathf.Cos(-angle * Mathf.Deg2Rad);
			float sin = Mathf.Sin(-angle * Mathf.Deg2Rad);
			pos = new Vector2(pos.x * cos - pos.y * sin, pos.x * sin + pos.y * cos);

			pos = new Vector2(pos.x - rect.width / 2, pos.y - rect.height / 2); // Origin on bottom-left corner
			pos = new Vector2(pos.x / rect.width, pos.y / rect.height); // Normalized coords
			pos = new Vector2(Utils.Mod(pos.x, 1), Utils.Mod(pos.y, 1));
			pos = new Vector2(pos.x * tex.width, pos.y * tex.height); // Texture coords

			var color = tex.GetPixel((int)pos.x, (int)pos.y);

			this._targetGraphic.rectTransform.eulerAngles = euler;
			return color.a > 0.001f;
		}

		private Texture2D GetTexture2D()
		{
			if (this._targetGraphic is RawImage)
			{
				return ((RawImage)this._targetGraphic).texture as Texture2D;
			}
			else if (this._targetGraphic is Image)
			{
				return ((Image)this._targetGraphic).sprite != null ? ((Image)this._targetGraphic).sprite.texture : null;
			}

			Utils.LogWarning("AlphaCheck placed on a uncompatible Graphic script yet...");
			return null;
		}
	}
}
