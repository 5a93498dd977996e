/*
 * Polls every frame and mirrors a source onto the Graphic on this object. The texture is copied
 * only from RawImage to RawImage and the sprite only from Image to Image. The colour comes from
 * colorSource when it is set and from source otherwise. Each event fires only when a value
 * actually changes, and both events start with empty handlers, so raising them needs no null
 * check.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    // Copy source color and/or image into target color and/or image
    public class UICopyGraphic : MonoBehaviour
    {
        [SerializeField]
        private Graphic       source;
        [SerializeField]
        private UIColorPicker colorSource;

        private Graphic       _target;
        public delegate void OnImageChanged();
        public event OnImageChanged HandleOnImageChanged = () => {};

        public delegate void OnColorChanged();
        public event OnColorChanged HandleOnColorChanged = () => {};

        void Start()
        {
            _target = GetComponent<Graphic>();
        }

        public void Update()
        {
            if (_target is RawImage)
            {
                RawImage target = _target as RawImage;
                if (source is RawImage)
                {
                    RawImage src = source as RawImage;
                    if (src && src.texture != target.texture )
                    {
                        target.texture = src.texture;
                        // After a texture change, the target's aspect ratio is updated to match
                        // the new texture.
                        _target.SetAspectRatioFromTexture(target.texture);
                        HandleOnImageChanged();
                    }
                }
            }
            else if (_target is Image)
            {
                Image target = _target as Image;
                if (source is Image)
                {
                    Image src = source as Image;
                    if (src  && src.sprite != target.sprite )
                    {
                        target.sprite = src.sprite;
                        HandleOnImageChanged();
                    }
                }
            }

            // When colorSource is assigned, the picker's value always takes precedence over the
            // source graphic's colour.
            if (colorSource)
            {
                if (colorSource.Value != _target.color)
                {
                    _target.color = colorSource.Value;
                    HandleOnColorChanged();
                }
            }
            else if (source)
            {
                if (source.color != _target.color)
                {
                    _target.color = source.color;
                    HandleOnColorChanged();
                }
            }
        }
    }
}
