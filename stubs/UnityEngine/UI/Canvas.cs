// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer, RenderMode and ICanvasRaycastFilter.
namespace UnityEngine
{
    /// <summary>
    /// How a canvas is placed: over the screen, in front of a camera, or in the world.
    /// </summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    /// <summary>
    /// Root of a UI hierarchy. Nothing is drawn here: it keeps its settings.
    /// </summary>
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>
        /// The topmost canvas among this one and its parents.
        /// </summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                Transform current = transform.parent;
                while (current != null)
                {
                    var canvas = current.GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        root = canvas;
                    }
                    current = current.parent;
                }
                return root;
            }
        }

        /// <summary>
        /// The area the canvas covers, in pixels: the screen, or its camera's view when placed
        /// in front of one, or its own rect in the world.
        /// </summary>
        public Rect pixelRect
        {
            get
            {
                if (renderMode == RenderMode.WorldSpace)
                {
                    var rect = transform as RectTransform;
                    return rect != null ? new Rect(0f, 0f, rect.rect.width, rect.rect.height) : new Rect(0f, 0f, 0f, 0f);
                }
                if (renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null)
                {
                    return worldCamera.pixelRect;
                }
                return new Rect(0f, 0f, Screen.width, Screen.height);
            }
        }

        /// <summary>
        /// Nothing is laid out or drawn here, so there is nothing to update.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    /// <summary>
    /// A component that accepts or refuses raycast hits on its rect and its children's.
    /// </summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>
    /// Alpha, interaction and raycast blocking shared by a UI object and its children.
    /// </summary>
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>
        /// When set, the groups above this one do not apply to its children.
        /// </summary>
        public bool ignoreParentGroups { get; set; }

        /// <summary>
        /// Hits pass only while the group blocks raycasts.
        /// </summary>
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return blocksRaycasts;
        }
    }

    /// <summary>
    /// Holds what a UI graphic would draw: here only the tint of its cross fades.
    /// </summary>
    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;

        public Color GetColor()
        {
            return _color;
        }

        public void SetColor(Color color)
        {
            _color = color;
        }
    }
}
