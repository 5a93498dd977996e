/*
 * Serves shared engine assets (media placeholders, preview materials, sprites, cursors) through
 * static accessors on the singleton instance, and manages the font registry. Start fills
 * _fontsByName from font prefabs: the default font plus _fonts on desktop, then CJK fallbacks on
 * TMP's default font, or only _accessibilityFonts under WebGL. Lookups such as GetTMPFont and
 * GetLightFont reduce a font name to its registry key first. Each frame, Update inspects the UI
 * objects under the mouse and swaps the cursor only when the hover state changes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS
{
	public class EngineAssets : PersistentSingleton<EngineAssets>
	{
		public const string FONT_DEFAULT = "OpenSans";

		[Header("Default media textures")]
		[SerializeField] Texture2D _defaultVideoTexture;
		[SerializeField] Texture2D _defaultSoundTexture;
		[SerializeField] Texture2D _defaultPDFTexture;

		[Header("Character Previews")]
		[SerializeField] Texture2D _playerTexture;
		[SerializeField] Material _characterPreviewMaterial;

		[Header("Sprites")]
		[SerializeField] Sprite _transparentSprite;
		[SerializeField] Sprite _missingMedia;
		[SerializeField] Sprite _missingMediaSquared;
		[SerializeField] Material _characterShadow;

		[Header("Fonts")]
		[SerializeField] string[] _fonts;
		[SerializeField] string[] _accessibilityFonts;
		[SerializeField] string[] _excludedProjectfonts;
		public const string LIGHT_FONT_SUFFIX = "-Light";
		[SerializeField] Font[] _cjkFont;

		[Header("Cursors")]
		[SerializeField] Texture2D _pointingHandCursor;
		[SerializeField] Texture2D _editionCursor;
		[SerializeField] Texture2D _stringEditionCursor;

		[SerializeField] Texture2D _editWidthCursor;
		[SerializeField] Texture2D _editHeightCursor;
		[SerializeField] Texture2D _editDiagUpRightCursor;
		[SerializeField] Texture2D _editDiagUpLeftCursor;

		enum EMouseState
		{
			NULL,
			EDIT,
			STRINGEDIT
		}

		/// <summary>
		/// Starts as NULL, the enum's default value, so the first frame over an editable field
		/// triggers a cursor change.
		/// </summary>
		EMouseState _currentState;

		/// <summary>
		/// Keyed by font prefab name; a later AddFont with the same name replaces the earlier
		/// entry.
		/// </summary>
		Dictionary<string, FontData> _fontsByName = new Dictionary<string, FontData>();

		public static Texture2D DefaultMovieTexture
		{
			get { return Instance._defaultVideoTexture; }
		}

		public static Texture2D DefaultSoundTexture
		{
			get { return Instance._defaultSoundTexture; }
		}

		public static Texture2D DefaultPDFTexture
		{
			get { return Instance._defaultPDFTexture; }
		}

		public static Texture2D PlayerTexture
		{
			get { return Instance._playerTexture; }
		}

		public static Material CharacterPreviewMaterial
		{
			get { return Instance._characterPreviewMaterial; }
		}

		public static Sprite TransparentSprite
		{
			get { return Instance._transparentSprite; }
		}

		public static Texture2D MissingMediaRaw
		{
			get { return Instance._missingMedia.texture; }
		}

		public static Texture2D MissingMediaSquaredRaw
		{
			get { return Instance._missingMediaSquared.texture; }
		}

		public static Material CharacterShadow
		{
			get { return Instance._characterShadow; }
		}

		public string[] AccessibilityFonts
		{
			get { return _accessibilityFonts; }
		}

		public Font CJKFont { get; set; }

		public Font[] BaseFonts
		{
			get
			{
				// Holds the Normal font of every registered entry, in the dictionary's value
				// order.
				var fonts = new Font[_fontsByName.Count];
				int index = 0;
				_fontsByName.Values.ForEach(pf =>
				{
					fonts[index++] = pf.Normal;
				});
				return fonts;
			}
		}

		public string[] ExcludedFonts
		{
			get { return _excludedProjectfonts; }
		}

		void Start()
		{
			// Outside WebGL the default font is registered before the _fonts list, so GetTMPFont's
			// fallback to FONT_DEFAULT has an entry to use.
			if (!AppInfos.WebGL)
			{
				AddFont(FONT_DEFAULT);
				foreach (var font in _fonts)
					AddFont(font);

				ApplyCJKFallBack();
			}
			else
			{
				foreach (var font in _accessibilityFonts)
					AddFont(font);
			}
		}

		public TMP_FontAsset GetLightFont(string fontName)
		{
			// Reduces the name with GetFontKey, so "OpenSans-Light" looks up the "OpenSans" entry;
			// unknown names give null.
			if (!_fontsByName.TryGetValue(GetFontKey(fontName), out FontData fontData))
				return null;

			return Utils.CreateTMPFont(fontData.Light);
		}

		public void AddFont(string fontPrefabName, bool force = false)
		{
			// Loads the font prefab only to read its FontData, then destroys the instance.
			var installedFonts = Font.GetOSInstalledFontNames();

			ProjectFont projectFont = Prefabs.Instantiate<ProjectFont>(System.IO.Path.Combine("Fonts", fontPrefabName));

			var fontData = projectFont.GetFontData();
			// A font is usable unless, in the editor, it is a system font that the OS does not
			// list by its Normal font name.
			bool isFontAvailable = !VTSInfos.Editor || !fontData.SystemFont || installedFonts.ContainsOne(f => f == fontData.Normal.name);
			// Under WebGL only accessibility fonts are kept unless force is set; elsewhere any
			// available font is kept.
			if (isFontAvailable && ((!AppInfos.WebGL || fontData.Accessibility) || force))
				_fontsByName[fontPrefabName] = fontData;

			Destroy(projectFont.gameObject);
		}

		string GetFontKey(string fontName)
		{
			// Keeps the text before the first '-', e.g. "Roboto-Light" gives "Roboto"; a name
			// without '-' is returned unchanged.
			return fontName.Split('-')[0];
		}

		public TMP_FontAsset CreateTMPFont(FontData pFont)
		{
			if (pFont == null)
				return null;

			TMP_FontAsset normalFontAsset = Utils.CreateTMPFont(pFont.Normal);
			// Slot 3 of TMP's weight table is the 300 (light) weight, so bold/light styling in TMP
			// text picks the Light face.
			normalFontAsset.fontWeightTable[3] = new TMP_FontWeightPair
			{
				regularTypeface = Utils.CreateTMPFont(pFont.Light)
			};
			// Starts with an empty fallback list rather than one inherited from the created asset.
			normalFontAsset.fallbackFontAssetTable = new List<TMP_FontAsset>();
			return normalFontAsset;
		}

		public void ApplyCJKFallBack()
		{
			ApplyCJKFallBack(_cjkFont);
		}

		public void ApplyCJKFallBack(Font[] fonts)
		{
			// Null array entries are skipped; each call appends new font assets to the default
			// asset's fallback table.
			foreach (var font in fonts)
			{
				if (font != null)
					TMP_Settings.defaultFontAsset.fallbackFontAssetTable.Add(Utils.CreateTMPFont(font));
			}
		}

		public TMP_FontAsset GetTMPFont(string fontName)
		{
			if (!_fontsByName.TryGetValue(GetFontKey(fontName), out FontData fontData))
				fontData = _fontsByName[FONT_DEFAULT];

			return fontData.TMPFont;
		}

		public Material GetFontUnderlayMaterial(TMP_FontAsset font)
		{
			if (font == null)
				font = _fontsByName[FONT_DEFAULT].TMPFont;

			// Builds a new material on each call, copied from the font's material, so the font's
			// own material keeps no underlay.
			var material = new Material(font.material);
			material.EnableKeyword("UNDERLAY_ON");
			material.SetColor("_UnderlayColor", Color.black);
			return material;
		}

		public bool HasFontLight(string fontName)
		{
			// Uses the name as given, without GetFontKey, and the indexer throws for a name that
			// is not registered.
			return _fontsByName[fontName].HasLightFont;
		}

		public bool IsAccessibilityFont(string fontName)
		{
			return _accessibilityFonts.ContainsOne(f => f == fontName);
		}

		public static Texture2D PointingHandCursor
		{
			get { return Instance._pointingHandCursor; }
		}

		private void Update()
		{
			UpdateCursor();
		}

		private void UpdateCursor()
		{
			// Nothing happens when neither edit cursor texture is assigned.
			if ((_editionCursor == null && _stringEditionCursor == null) || VTSEngine.ReviewerMode)
				return;

			var newState = IsMouseHoverEditableField();

			// The cursor is set only on a state change, not every frame.
			if (newState != _currentState)
			{
				if (newState == EMouseState.EDIT)
					Utils.SetCursor(_editionCursor, Vector2.zero, "");
				else if (newState == EMouseState.STRINGEDIT)
					Utils.SetCursor(_stringEditionCursor, new Vector2(_stringEditionCursor.width / 2f, _stringEditionCursor.height / 2f), "");
				else
					Utils.ResetCursor("");

				_currentState = newState;
			}
		}

		EMouseState IsMouseHoverEditableField()
		{
			List<GameObject> results = UIUtils.GetHoveredObjects();

			if (results == null)
				return EMouseState.NULL;

			// Depth is the count of ancestors, so objects nested deeper in the UI hierarchy sort
			// first.
			Dictionary<GameObject, int> depths = new Dictionary<GameObject, int>();
			results.RemoveAll(a => a == null);

			foreach (var go in results)
			{
				int d = 0;
				Transform t = go.transform;
				while (t.parent != null)
				{
					t = t.parent;
					d++;
				}
				depths[go] = d;
			}

			// Negating the comparison sorts by descending depth: an input's text child (deeper)
			// comes before the input itself.
			results.Sort((a, b) => -depths[a].CompareTo(depths[b]));

			// Checked after removing null entries, since every hovered object may have been null.
			if (results.Count == 0)
				return EMouseState.NULL;

			//test input
			var field = results[0].GetComponent<TMP_InputField>();
			if (field != null && field.interactable)
			{
				// An unfocused field shows the edit cursor; a focused one, where text is being
				// typed, shows the text cursor.
				if (!field.isFocused)
					return EMouseState.EDIT;
				else
					return EMouseState.STRINGEDIT;
			}

			if (results.Count < 2)
			{
				return EMouseState.NULL;
			}

			//Need to double-check because the placeholder doesn't have the exact properties of the TMP dropdown
			if (results[1].name == "Placeholder" && results.Count > 2)
				field = results[2].GetComponent<TMP_InputField>();
			else
				field = results[1].GetComponent<TMP_InputField>();
			if (field != null && field.interactable)
			{
				if (!field.isFocused)
					return EMouseState.EDIT;
				else
					return EMouseState.STRINGEDIT;
			}

			// The dropdown is always read from the second hit, even when the Placeholder branch
			// used the third for the input field.
			var dropdown = results[1].GetComponent<TMP_Dropdown>();
			//test dropdown
			if (dropdown != null && dropdown.interactable)
				return EMouseState.EDIT;

			return EMouseState.NULL;
		}

		/// <summary>
		/// Provide an angle in the form of a direction. 
		/// For example: a 45° angle would look like Vector2(1,1) or Vector2(-1, -1), an horizontal angle would look like Vector2.X or -Vector2.X
		/// </summary>
		/// <param name="factor">The vector representing the direction of the widget in the form of a direction</param>
		/// <returns>The closer cursor corresponding to the given angle</returns>
		public Texture2D GetSizeEditCursor(Vector2 factor)
		{
			// Eight compass directions clockwise from up; opposite directions are four steps
			// apart.
			Vector2[] cursorAngles = new Vector2[]
			{
				new Vector2(0, 1),
				new Vector2(1, 1),
				new Vector2(1, 0),
				new Vector2(1, -1),
				new Vector2(0, -1),
				new Vector2(-1, -1),
				new Vector2(-1, 0),
				new Vector2(-1, 1)
			};
			Texture2D[] cursors = new Texture2D[]
			{
				_editHeightCursor,
				_editDiagUpRightCursor,
				_editWidthCursor,
				_editDiagUpLeftCursor
			};
			float minAngle = 360;
			int bestIndex = 0;
			for (int i = 0; i < cursorAngles.Length; i++)
			{
				float angle = Mathf.Abs(Vector2.Angle(cursorAngles[i], factor));
				// Strict comparison keeps the earlier direction on a tie.
				if (angle < minAngle)
				{
					minAngle = angle;
					bestIndex = i;
				}

			}
			// Modulo 4 gives opposite directions the same cursor: factor (-1,-1) matches index 5,
			// and 5 % 4 = 1 selects the up-right diagonal cursor.
			return cursors[bestIndex % (cursors.Length)];
		}
	}
}
