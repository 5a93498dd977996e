// Stand-in for TextMeshPro (Unity package): font assets and settings.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A font ready for text: the source font, its material, the typefaces by weight and the
    /// fallbacks for missing characters. No glyph is rendered here.
    /// </summary>
    public class TMP_FontAsset : Object
    {
        internal const string DistanceFieldShader = "TextMeshPro/Distance Field";

        /// <summary>
        /// One slot per weight, 100 to 900.
        /// </summary>
        public TMP_FontWeightPair[] fontWeightTable = new TMP_FontWeightPair[9];

        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();

        public Material material;

        /// <summary>
        /// A font asset built from a font, named after it.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            if (font == null)
            {
                return null;
            }
            return new TMP_FontAsset
            {
                name = font.name + " SDF",
                material = new Material(Shader.Find(DistanceFieldShader))
            };
        }
    }

    /// <summary>
    /// The regular and italic typefaces of one weight.
    /// </summary>
    public struct TMP_FontWeightPair
    {
        public TMP_FontAsset regularTypeface;
    }

    /// <summary>
    /// Project wide text settings.
    /// </summary>
    public class TMP_Settings
    {
        private static TMP_FontAsset _defaultFontAsset;

        /// <summary>
        /// The font of texts that set none; an empty asset until one is set.
        /// </summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (_defaultFontAsset == null)
                {
                    _defaultFontAsset = new TMP_FontAsset
                    {
                        name = "Default SDF",
                        material = new Material(Shader.Find(TMP_FontAsset.DistanceFieldShader))
                    };
                }
                return _defaultFontAsset;
            }
            set => _defaultFontAsset = value;
        }
    }
}
