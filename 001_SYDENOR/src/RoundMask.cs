/*
 * Gives a RawImage its own copy of its material and keeps three shader floats in sync: the rect's
 * aspect ratio, the texture's aspect ratio and an angle value. Init is lazy and only runs once,
 * because a non-null _material marks it as done. So SetTexture, SetAngles, SetDefaultAngle and
 * resize callbacks can run before Start. Cached property IDs avoid a string lookup on every
 * SetFloat.
 */
using UI = UnityEngine.UI;
using UE = UnityEngine;

namespace SYDENOR
{
    [UE.RequireComponent(typeof(UI.RawImage))]
    public class RoundMask : UE.MonoBehaviour
    {
        // static optimization
        private static int _maskRatioID = UE.Shader.PropertyToID("_MaskRatio");
        private static int _texRatioID = UE.Shader.PropertyToID("_MainTexRatio");
        private static int _anglesID = UE.Shader.PropertyToID("_Angles");

        private UI.RawImage _rawImage;
        private UE.Material _material;
        private UE.RectTransform _rectTransform;
        /// <summary>
        /// Angle value read from the material when it is copied, restored by SetDefaultAngle.
        /// </summary>
        private float _defaultAngles;

        [UE.TooltipAttribute("Set this ratio manually if the RawImage's texture is a Unity asset.")]
        [UE.SerializeField]
        private float _texRatioOverride = -1f;

        private void Start()
        {
            Init();
        }

        private void Init()
        {
            if (_material != null)
            {
                return;
            }

            _rawImage = GetComponent<UI.RawImage>();
            _rectTransform = _rawImage.rectTransform;

            // Copying the material keeps the shader values of this image from changing other
            // images that share the original material.
            _material = new UE.Material(_rawImage.material);
            _defaultAngles = _material.GetFloat(_anglesID);
            RefreshMaskRatio();
            // During initialization the override is allowed, whereas SetTexture ignores it unless
            // asked.
            RefreshTexRatio(true);

            _rawImage.material = _material;
        }

        private void OnRectTransformDimensionsChange()
        {
            Init();
            RefreshMaskRatio();
        }

        private void RefreshMaskRatio()
        {
            UE.Rect rect = _rectTransform.rect;
            // Example: a 200 x 100 rect gives 2. A zero height yields an infinite or NaN ratio by
            // float division.
            float ratio = rect.width / rect.height;
            _material.SetFloat(_maskRatioID, ratio);
        }

        public virtual void SetTexture(UE.Texture texture, bool useRatioOverride = false)
        {
            Init();
            _rawImage.texture = texture;
            RefreshTexRatio(useRatioOverride);
        }

        private void RefreshTexRatio(bool useRatioOverride)
        {
            // When there is no override and no texture, the previous _MainTexRatio is left
            // untouched.
            if (useRatioOverride && _texRatioOverride > 0f)
            {
                SetTexRatio(_texRatioOverride);
            }
            else if (_rawImage.texture != null)
            {
                SetTexRatio(_rawImage.texture.GetAspectRatio());
            }
        }

        private void SetTexRatio(float texRatio)
        {
            _material.SetFloat(_texRatioID, texRatio);
        }

        public void SetAngles(float angle)
        {
            Init();
            // The value is clamped to the 0 to 1 range before it reaches the shader.
            _material.SetFloat(_anglesID, UE.Mathf.Clamp01(angle));
        }

        public void SetDefaultAngle()
        {
            Init();
            _material.SetFloat(_anglesID, _defaultAngles);
        }
    }
}
