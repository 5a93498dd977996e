/*
 * Lets the user pick a colour by pointing at pixels of swatch images. Each frame, the pixel under
 * the control position is sampled for a hover preview, and a click on a swatch stores that pixel's
 * colour as Value. Changes made by clicking or with the alpha slider are published as a hex string
 * through OnValueChanged. ValueDataBind ties that event to a StringData through an
 * ObservableColorButton on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public class UIColorPicker : MonoBehaviour
	{
		[HideInInspector]
		public OnChangeEvent OnValueChanged { get; } = new OnChangeEvent();

		[System.Serializable]
		public class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }

		protected const int PREVIEW_SIZE = 30;

		[SerializeField]
		protected Button[] _sourceImages;
		private bool _useAlpha;

		[SerializeField]
		protected UISlider _alphaSlider;
		[SerializeField]
		protected GameObject _alphaSliderContainer;

		[SerializeField]
		[Header("UIColorPicker")]
		protected Color _value = Color.white;
		[SerializeField]
		private bool _displayPreviewOnMouse = true;
		private Image _preview;

		protected bool _mouseOn;
		private Color _hoveredColor = Color.clear;

		public Color Value
		{
			get => _value;
			// Setting Value does not raise OnValueChanged. It only moves the alpha slider to the
			// new alpha, or to 1 when alpha is not in use.
			set
			{
				this._value = value;
				if (this._alphaSlider)
				{
					this._alphaSlider.value = _useAlpha ? _value.a : 1f;
				}
			}
		}

		#region Core

		void Start()
		{
			if (this._alphaSlider)
			{
				this._alphaSlider.OnEndEdit.AddListener(this.HandleOnAlphaSliderEndEdit);
			}

			foreach (var image in this._sourceImages)
				image.AddListener(this.OnColorSelect);

			// Instantiate a preview if needed
			if (this._displayPreviewOnMouse && !this._preview)
			{
				var ui = Prefabs.Instantiate<UIColorPickerPreview>();
				ui.gameObject.GetOrAddComponent<LayoutElement>().ignoreLayout = true;
				this.transform.AddChildNormalized(ui);
				this._preview = ui.Target;
			}

			OnStart();
		}

		protected virtual void OnStart()
        {

        }

		/// <summary>
		/// Clicks on a transparent pixel or outside every swatch are ignored. A slider at 0 leaves
		/// the swatch pixel's own alpha in place.
		/// </summary>
		private void OnColorSelect()
		{
			if (!IsHovered(out Color value))
				return;
			if (this._alphaSlider && this._alphaSlider.value != 0)
			{
				value.a = this._alphaSlider.value;
			}

			this.Value = value;
			this.InvokeValueChanged();
		}

		private void Update()
		{
			// Runs every frame. The hovered colour is reset to clear when nothing opaque is under
			// the control position.
			IsHovered(out this._hoveredColor);
			if (this._displayPreviewOnMouse && this._preview)
			{
				this._preview.color = this._hoveredColor;
			}
		}

		#endregion

		#region Alpha Slider
		public void DisplayAlphaSlider(bool show)
		{
            if (this._alphaSlider && this._alphaSliderContainer != null)
            {
				this._alphaSliderContainer.gameObject.SetActive(show);
            }
		}
		#endregion

		#region Utils

		/// <summary>
		/// The first swatch whose world rect contains the pointer decides the result, and a fully
		/// transparent pixel there returns false without trying later swatches. The explicit cast
		/// requires the swatch's main texture to be a Texture2D.
		/// </summary>
		private bool IsHovered(out Color hoveredColor)
		{
			hoveredColor = Color.clear;
			foreach (var image in this._sourceImages)
			{
				var imageRect = image.GetComponent<RectTransform>().GetWorldRect();
				Vector2 pos = CanvasCoords.ControlPos;
				
				if (imageRect.Contains(pos))
				{
					var t = (Texture2D) image.targetGraphic.mainTexture;

					// The rect's y is moved to its top edge, and the pointer's distance down from
					// it is flipped back. This gives coordinates measured from the bottom-left, as
					// GetPixel expects: a swatch's centre maps to (0.5, 0.5) and then to pixel
					// (width/2, height/2).
					imageRect = new Rect(imageRect.x, imageRect.y + imageRect.height, imageRect.width, imageRect.height);
					pos = new Vector2(pos.x - imageRect.x, imageRect.y - pos.y);
					pos = new Vector2(pos.x / imageRect.width, 1f - pos.y / imageRect.height);

					pos = new Vector2(pos.x * t.width, pos.y * t.height);

					Color color = t.GetPixel((int)pos.x, (int)pos.y);

					if (color.a == 0)
						return false;

					hoveredColor = color;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the slider itself rather than the argument, and the Value setter then writes the
		/// same alpha back to it.
		/// </summary>
		void HandleOnAlphaSliderEndEdit(float value)
		{
			Color c = this.Value;
			c.a = this._alphaSlider.value;
			this.Value = c;

			this.InvokeValueChanged();
        }
		private void InvokeValueChanged()
		{
			this.OnValueChanged.Invoke(Value.ToHexa());
		}

		/// <summary>
		/// Reports false when any CanvasGroup on this object or its parents has blocksRaycasts
		/// turned off.
		/// </summary>
		private bool CanBeClicked()
		{
			foreach (var cg in this.GetComponentsInParent<CanvasGroup>())
				if (!cg.blocksRaycasts)
					return false;

			return true;
		}
        #endregion

        #region ValueDataBind
        /// <summary>
        /// _useAlpha is set before the bind is made, so later Value writes already handle alpha the
        /// right way. The bind is two-way by default.
        /// </summary>
        public ValueDataBind<string> ValueDataBind(StringData source, bool useAlpha, EBindType type = EBindType.TwoWay)
		{
			this._useAlpha = useAlpha;
			DisplayAlphaSlider(this._useAlpha);

			ObservableColorButton button = this.gameObject.GetOrAddComponent<ObservableColorButton>();

			var bind = new ValueDataBind<string>(source, button, type);
			button.AddBind(bind);

			return bind;
		}
        #endregion
    }
}
