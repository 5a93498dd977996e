// Stand-in for the Unity engine: Image and RawImage, the UI graphics that show a sprite or a texture.
namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a sprite, whole, sliced, tiled or partly filled.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        private Sprite _sprite;
        private float _fillAmount = 1f;

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                if (_sprite != value)
                {
                    _sprite = value;
                    SetAllDirty();
                }
            }
        }

        public Type type { get; set; } = Type.Simple;

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        /// <summary>
        /// Part of the sprite shown when filled, from 0 to 1.
        /// </summary>
        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        public bool fillCenter { get; set; } = true;

        public bool fillClockwise { get; set; } = true;

        /// <summary>
        /// Where the fill starts; its meaning depends on the fill method.
        /// </summary>
        public int fillOrigin { get; set; }

        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public override Texture mainTexture => _sprite != null ? _sprite.texture : null;
    }

    /// <summary>
    /// Shows a texture.
    /// </summary>
    public class RawImage : MaskableGraphic
    {
        private Texture _texture;

        public Texture texture
        {
            get => _texture;
            set
            {
                if (_texture != value)
                {
                    _texture = value;
                    SetVerticesDirty();
                    SetMaterialDirty();
                }
            }
        }

        public override Texture mainTexture => _texture;
    }
}
