// Stand-in for the Unity engine: Graphic and MaskableGraphic, the drawable UI components.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the UI components that draw. Nothing is drawn here: a graphic keeps its colour,
    /// material and raycast setting.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private Color _color = Color.white;
        private Material _material;

        public virtual Color color
        {
            get => _color;
            set
            {
                if (_color != value)
                {
                    _color = value;
                    SetVerticesDirty();
                }
            }
        }

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material material
        {
            get => _material;
            set
            {
                if (_material != value)
                {
                    _material = value;
                    SetMaterialDirty();
                }
            }
        }

        /// <summary>
        /// The texture drawn. Graphics without a texture give null.
        /// </summary>
        public virtual Texture mainTexture => null;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// The nearest canvas among this object and its parents.
        /// </summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>
        /// The renderer of this object, which keeps the cross fade tint.
        /// </summary>
        public CanvasRenderer canvasRenderer
        {
            get
            {
                var renderer = GetComponent<CanvasRenderer>();
                return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// Asks for a layout rebuild of this rect. Nothing is laid out here, so there is nothing to rebuild.
        /// </summary>
        public virtual void SetLayoutDirty()
        {
        }

        /// <summary>
        /// Asks for the mesh to be rebuilt. Nothing is drawn here, so there is nothing to rebuild.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
        }

        /// <summary>
        /// Asks for the material to be updated. Nothing is drawn here, so there is nothing to update.
        /// </summary>
        public virtual void SetMaterialDirty()
        {
        }

        /// <summary>
        /// Fills the mesh to draw. Nothing reads it here.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        /// <summary>
        /// Moves the tint to the colour. There is no animation, so it is reached at once.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha)
            {
                return;
            }
            var renderer = canvasRenderer;
            var result = renderer.GetColor();
            if (useRGB)
            {
                result.r = targetColor.r;
                result.g = targetColor.g;
                result.b = targetColor.b;
            }
            if (useAlpha)
            {
                result.a = targetColor.a;
            }
            renderer.SetColor(result);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }
    }

    /// <summary>
    /// A graphic that a Mask or RectMask2D can clip.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>
    /// Vertices and triangles of a graphic's mesh.
    /// </summary>
    public class VertexHelper
    {
        private readonly System.Collections.Generic.List<Vector3> _positions = new System.Collections.Generic.List<Vector3>();
        private readonly System.Collections.Generic.List<int> _indices = new System.Collections.Generic.List<int>();

        public void Clear()
        {
            _positions.Clear();
            _indices.Clear();
        }
    }
}
