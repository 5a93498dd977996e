// Stand-in for TextMeshPro (Unity package): TMP_Text and TextMeshProUGUI.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A text with its font settings. Nothing is drawn: the preferred size is estimated from the
    /// number of characters and lines and the font size.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        /// <summary>
        /// Average width of a character, as a share of the font size.
        /// </summary>
        private const float CharacterWidthRatio = 0.5f;

        /// <summary>
        /// Height of a line, as a share of the font size.
        /// </summary>
        private const float LineHeightRatio = 1.2f;

        private static readonly Regex RichTextTag = new Regex("<[^<>]*>");

        private string _text = string.Empty;
        private TMP_FontAsset _font;
        private Material _fontMaterial;

        public virtual string text
        {
            get => _text;
            set
            {
                value = value ?? string.Empty;
                if (_text == value)
                {
                    return;
                }
                _text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TMP_FontAsset font
        {
            get => _font != null ? _font : TMP_Settings.defaultFontAsset;
            set
            {
                if (_font != value)
                {
                    _font = value;
                    _fontMaterial = null;
                    SetAllDirty();
                }
            }
        }

        /// <summary>
        /// This text's own copy of the font material.
        /// </summary>
        public virtual Material fontMaterial
        {
            get
            {
                if (_fontMaterial == null && font != null && font.material != null)
                {
                    _fontMaterial = new Material(font.material);
                }
                return _fontMaterial;
            }
            set => _fontMaterial = value;
        }

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; } = 18f;

        public float fontSizeMax { get; set; } = 72f;

        public bool enableAutoSizing { get; set; }

        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public FontWeight fontWeight { get; set; } = FontWeight.Regular;

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        /// <summary>
        /// Left, top, right and bottom insets of the text area.
        /// </summary>
        public Vector4 margin { get; set; }

        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;

        /// <summary>
        /// Extra space between lines, in hundredths of the font size.
        /// </summary>
        public float lineSpacing { get; set; }

        /// <summary>
        /// Width of the longest line, with the margins.
        /// </summary>
        public virtual float preferredWidth
        {
            get
            {
                float longest = 0f;
                foreach (var line in GetLines())
                {
                    longest = Mathf.Max(longest, line.Length * fontSize * CharacterWidthRatio);
                }
                return longest + margin.x + margin.z;
            }
        }

        /// <summary>
        /// Height of the lines, wrapped at the rect width, with the margins.
        /// </summary>
        public virtual float preferredHeight
        {
            get
            {
                float availableWidth = rectTransform != null ? rectTransform.rect.width - margin.x - margin.z : 0f;
                int lineCount = 0;
                foreach (var line in GetLines())
                {
                    float lineWidth = line.Length * fontSize * CharacterWidthRatio;
                    lineCount += availableWidth > 0f ? Mathf.Max(1, Mathf.CeilToInt(lineWidth / availableWidth)) : 1;
                }
                float lineHeight = fontSize * (LineHeightRatio + lineSpacing / 100f);
                return lineCount * lineHeight + margin.y + margin.w;
            }
        }

        /// <summary>
        /// The lines shown, without the rich text tags.
        /// </summary>
        private string[] GetLines()
        {
            return RichTextTag.Replace(_text, string.Empty).Split('\n');
        }
    }

    /// <summary>
    /// A text in a UI canvas.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
