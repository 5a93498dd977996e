/*
 * Replaces a RawImage's material with a per-instance copy of the shared texture-mask material. It
 * sets the mask mode, mask texture and mask ratio on that copy once, during the lazy Init. After
 * that, only the main texture's aspect ratio and the _Ratio value are refreshed. In
 * SlicedHorizontal mode, _Ratio follows the world-space aspect ratio of the rect and is recomputed
 * on resize. In other modes it is the fixed serialized _maskRatio.
 */
using UI = UnityEngine.UI;
using UE = UnityEngine;

namespace SYDENOR
{
    [UE.RequireComponent(typeof(UI.RawImage))]
    public class TextureMask : UE.MonoBehaviour
    {
        //static optimization
        private static int _ratioID = UE.Shader.PropertyToID("_Ratio");

        [UE.SerializeField]
        private UE.Texture _maskTexture;

        [UE.SerializeField]
        private EMaskMode _maskMode = EMaskMode.Stretched;

        [UE.SerializeField]
        private float _maskRatio = 1f;

        [UE.TooltipAttribute("Set this ratio manually if the RawImage's texture is a Unity asset.")]
        [UE.SerializeField]
        private float _texRatioOverride;

        private UI.RawImage _rawImage;
        private UE.Material _material;
        private UE.RectTransform _rectTransform;

        private void Start()
        {
            Init();
            // Start refreshes the texture ratio explicitly, because Init itself sets only the mask
            // properties and _Ratio.
            RefreshTextureProperties();
        }

        public virtual void SetTexture(UE.Texture texture)
        {
            Init();
            _rawImage.texture = texture;
            RefreshTextureProperties();
        }

        private void Init()
        {
            if (_material != null)
            {
                return;
            }

            _rawImage = GetComponent<UI.RawImage>();
            _rectTransform = _rawImage.rectTransform;

            // Called before TextureMaskMaterial is read, because that property goes through the
            // singleton's Instance.
            MaskAssets.CreateFromPrefab();
            _material = new UE.Material(MaskAssets.TextureMaskMaterial);
            _material.SetInt("_MaskMode", (int)_maskMode);
            _material.SetTexture("_MaskTex", _maskTexture);
            _material.SetFloat("_MaskRatio", _maskRatio);
            RefreshMainRatio();

            _rawImage.material = _material;
        }

        private void RefreshTextureProperties()
        {
            // With no texture assigned, _MainTexRatio keeps its earlier value.
            if (_rawImage.texture != null)
            {
                float value = _texRatioOverride > 0f ? _texRatioOverride : _rawImage.texture.GetAspectRatio();
                _material.SetFloat("_MainTexRatio", value);
            }
        }

        private void OnRectTransformDimensionsChange()
        {
            // Only the sliced mode depends on the rect's shape, so other modes ignore resizes.
            if (_maskMode == EMaskMode.SlicedHorizontal)
            {
                Init();
                RefreshMainRatio();
            }
        }

        private void RefreshMainRatio()
        {
            if (_maskMode == EMaskMode.SlicedHorizontal)
            {
                var rect = _rectTransform.GetWorldRect();
                // Example: a world rect 300 wide and 60 high gives a ratio of 5.
                float ratio = rect.width / rect.height;
                _material.SetFloat(_ratioID, ratio);
            }
            else
            {
                _material.SetFloat(_ratioID, _maskRatio);
            }
        }
    }
}
