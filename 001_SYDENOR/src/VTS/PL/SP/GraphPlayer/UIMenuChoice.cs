/*
 * Renders one selectable entry of a menu. Init stores the menu, block, template and choice model,
 * and caches the button's default graphic, sprite and font sizes. It then runs RefreshTextAndImage
 * and RefreshTextAlignment and hooks up the selection callback. RefreshTextAndImage chooses
 * between a simple layout and a combined image-plus-text layout, sizes the label, and applies
 * template-gated options such as round corners, shadows and image tinting. Branches guarded by
 * UIMenu.IsInEditor undo those options, so a refresh after a setting is turned off puts the
 * defaults back.
 */
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using System;
using SYDENOR.UIStyle;
using SYDENOR.VTS.Medias;
using TMPro;
using Object = UnityEngine.Object;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIMenuChoice : MonoBehaviour
    {

		#region Fields

		[Header("Main")]
		[SerializeField]
		private Button _button;
		[SerializeField]
		private TMP_Text _text;
		[SerializeField]
		private RawImage _rawImage;
		[Header("Advanced Image + Text")]
		[SerializeField]
		private TMP_Text _comboText;
		[SerializeField]
		private RawImage _comboImage;
		[SerializeField]
		private GameObject _comboModeContainer;
		[SerializeField]
		private GameObject _simpleModeContainer;
		[Header("Misc")]
		[SerializeField]
		private Image _indexedBackground;
		[SerializeField]
		private bool _applyUIScaleOnFontSize = true;
		[SerializeField]
		private bool _buttonOnImage;
		[SerializeField]
		private bool _textCanBeOverImage;

		#endregion

		#region Members

		protected UIMenu _menu;
		private MenuBlock _menuBlock;
		private MenuTemplate _template;
		private MenuChoice _model;
		private Graphic _defaultButtonTargetGraphic;
		private Sprite _defaultButtonSprite;
		float _defaultTextSize;
		float _defaultComboTextSize;
		bool _available;

		#endregion

		#region Methods

		public void Init(UIMenu menu, MenuBlock menuBlock, MenuTemplate template, MenuChoice model, int index, bool available, UnityEngine.Events.UnityAction onSelected)
		{
			_menu = menu;
			_menuBlock = menuBlock;
			_template = template;
			_model = model;
			_available = available;

			// Defaults are captured before the first refresh, because RefreshTextAndImage may swap
			// the button's target graphic and clear its sprite; the editor branches restore them
			// from these copies.
			_defaultButtonTargetGraphic = _button.targetGraphic;
            if (_defaultButtonTargetGraphic is Image defaultButtonImage)
			{
				_defaultButtonSprite = defaultButtonImage.sprite;
				ScalePixelsPerUnit.Apply(defaultButtonImage);
			}

			_defaultTextSize = GetDefaultTextSize(_text);
			_defaultComboTextSize = GetDefaultTextSize(_comboText);

			RefreshTextAndImage(null);
			RefreshTextAlignment();
			_button.AddListener(onSelected);

			if (_indexedBackground != null)
				_indexedBackground.gameObject.SetOpacity(index.IsEven() ? 0.85f : 1f);
		}
		public void PlayOpenAnimation(float delay)
		{
			gameObject.SetVisible(false);
			transform.SetLocalScale(1.15f);
			// Unavailable choices end at one-third opacity and never start blocking raycasts, so
			// they cannot be clicked.
			Tweener.Begin(gameObject, UIMenuPlayer.ANIM_DURATION).Opacity(_available ? 1 : 0.33f).Scale(1f).SetDelay(delay).SetCallback(() =>
			{
				gameObject.SetBlocksRaycasts(_available);
			});
		}
		/// <summary>
		/// Gives the base font size before scaling: 20 when no label is assigned, the auto-size
		/// maximum when auto-sizing is on, and the fixed font size otherwise.
		/// </summary>
		float GetDefaultTextSize(TMP_Text label)
		{
			if (label == null)
				return 20f;
			if (label.enableAutoSizing)
				return label.fontSizeMax;
			return label.fontSize;
		}
		/// <summary>
		/// A non-null forcedText replaces the model text; a forcedTextSizeMultiplier of zero or
		/// below falls back to the block's multiplier.
		/// </summary>
		public void RefreshTextAndImage(string forcedText, float forcedTextSizeMultiplier = -1)
		{
			Texture texture = null;
			// A texture is used only when the template allows images and the media is already
			// loaded; otherwise the choice renders as text only.
			if (_template.allowImages && _model.Media.HasValue)
			{
				var media = PersistentSingleton<MediaManager>.Instance.GetMediaByPath(_model.Media.Value);
				if (media != null && media.IsLoaded)
					texture = media.texture;
			}
			string text = forcedText ?? _model.Text.GetText().Value;
			if (Singleton<ScenarioMain>.Exists)
				text = ScenarioMain.ReplaceTextVariables(text);
			bool hasTexture = texture != null;
			// The combo layout is used only when there is both a texture and non-empty text.
			bool hasCombo = hasTexture && !string.IsNullOrEmpty(text);
			if (_simpleModeContainer != null)
				_simpleModeContainer.SetActive(!hasCombo);
			if (_comboModeContainer != null)
				_comboModeContainer.SetActive(hasCombo);

            // Falls back to the simple image when the combo image is not assigned.
            RawImage image = hasCombo && _comboImage != null ? _comboImage : _rawImage;
			if (image != null)
			{
				if (texture != null)
				{
					image.SetActive(true);
					image.color = Color.white;

					UISelectableStyle ss;
					if (_template.allowImageUseTextColor && _button.TryGetComponent(out ss))
					{
						bool imageUseTextColor = _menuBlock.ImageUseTextColor.Value;
						if (imageUseTextColor)
						{
							// Registers both images, whichever layout is active.
							ss.AddContentOverride(_rawImage);
							ss.AddContentOverride(_comboImage);
							ss.UpdateContentStyle();
						}
						else if (UIMenu.IsInEditor)
						{
							ss.RemoveContentOverride(_rawImage);
							ss.RemoveContentOverride(_comboImage);
							ss.UpdateContentStyle();
						}
					}

					// An image with a RoundMask receives the texture through the mask; any other
					// image gets the texture directly, with its aspect ratio taken from that
					// texture.
					if (image.TryGetComponent(out RoundMask roundMask))
					{
						roundMask.SetTexture(texture, false);
						if(_template.allowRoundCorners)
						{
							if (_menuBlock.RoundCorners.Value == false)
							{
								roundMask.SetAngles(0f);
								image.Reactivate();    // Forces MaskableGraphic update according to the round mask
							}
							else if (UIMenu.IsInEditor)
							{
								roundMask.SetDefaultAngle();
								image.Reactivate();    // Forces MaskableGraphic update according to the round mask
							}
						}
					}
					else
					{
						image.texture = texture;
						image.SetAspectRatioFromTexture();
					}
				}
				else
				{
					image.SetActive(false);
				}
			}

			TMP_Text label = hasCombo && _comboText != null ? _comboText : _text;
			if (label != null)
			{
				if (!string.IsNullOrEmpty(text))
				{
					label.SetActive(true);
					label.text = text.ToNonBreakingSpaces();
					float defaultSize = label == _text ? _defaultTextSize : _defaultComboTextSize;
					float textSizeMultiplier = forcedTextSizeMultiplier > 0 ? forcedTextSizeMultiplier : _menuBlock.TextSizeMultiplier.Value;
					// Example: a default size of 20, a block multiplier of 1.5 and a UIScale of
					// 1.2 give 20*1.5*1.2 = 36. The result is rounded and written to fontSizeMax
					// under auto-sizing, and to fontSize otherwise.
					float customSize = defaultSize * textSizeMultiplier;
					if (_applyUIScaleOnFontSize)
						customSize *= VTSPlayer.UIScale;
					int roundedCustomSize = Mathf.RoundToInt(customSize);
					if (label.enableAutoSizing)
						label.fontSizeMax = roundedCustomSize;
					else
						label.fontSize = roundedCustomSize;

					if (_template.allowTextShadow && _menuBlock.TextShadow.Value)
					{
						label.SetShadow(true);
						label.SetShadowColor(new Color(0f, 0f, 0f, 0.65f));
						label.SetShadowDistance(new Vector2(1.5f, -1.0f));
					}
					else if (UIMenu.IsInEditor)
					{
						label.SetShadow(false);
					}
				}
				else
				{
					label.SetActive(false);
				}
			}

			if(hasTexture)
			{
				// With an image present, the button's target graphic moves onto that image with
				// white styles, and the default background graphic is hidden.
				if(_buttonOnImage)
				{
					SetButtonStyle(image, "white", "white");
					_defaultButtonTargetGraphic.SetActive(false);
				}
				if(_textCanBeOverImage)
				{
					SetTextStyle(label, "white");
				}
			}
			else
			{
				// Without an image, turning round corners off clears the button sprite; only in
				// the editor is the cached default sprite put back.
				if (_template.allowRoundCorners && _defaultButtonTargetGraphic is Image buttonImage)
				{
					if (_menuBlock.RoundCorners.Value == false)
						buttonImage.sprite = null;
					else if (UIMenu.IsInEditor)
						buttonImage.sprite = _defaultButtonSprite;
				}

				if (UIMenu.IsInEditor)
				{
					if (_buttonOnImage)
					{
						SetButtonStyle(_defaultButtonTargetGraphic, "player_selectable01", "");
						_defaultButtonTargetGraphic.SetActive(true);
					}
					if (_textCanBeOverImage)
					{
						SetTextStyle(label, "player_content");
					}
				}
			}
		}
		private void SetButtonStyle(Graphic targetGraphic, string styleKey, string contentStyleKey)
		{
			_button.targetGraphic = targetGraphic;
			UISelectableStyle bss = _button.GetOrAddComponent<UISelectableStyle>();
			bss.SetStyleKey(styleKey);
			bss.SetContentStyleKey(contentStyleKey);
		}
		private void SetTextStyle(TMP_Text label, string styleKey)
		{
			UIGraphicStyle gs = label.GetOrAddComponent<UIGraphicStyle>();
			gs.SetStyleKey(styleKey);
		}
		public void RefreshTextAlignment()
		{
			if (_template.allowTextAlignement)
			{
				_text.alignment = _menuBlock.GetTextAlignmentAsUnityTextAlignment();
				// The combo text copies the main label's alignment so both layouts match.
				if (_comboText != null)
					_comboText.alignment = _text.alignment;
			}
		}

		#endregion

	}
}
