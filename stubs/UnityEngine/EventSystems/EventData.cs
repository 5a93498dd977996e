// Stand-in for the Unity engine: the event data passed to the event handlers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Data of an event sent by the event system.
    /// </summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>
    /// Data of a pointer (mouse or touch) event.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 scrollDelta { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }

        /// <summary>
        /// The objects the pointer is over, from the innermost hovered one up.
        /// </summary>
        public List<GameObject> hovered = new List<GameObject>();

        public bool IsScrolling()
        {
            return scrollDelta.sqrMagnitude > 0f;
        }
    }

    /// <summary>
    /// A hit found by a raycaster under a screen position.
    /// </summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public int depth;
        public Vector3 worldPosition;

        public bool isValid => module != null && gameObject != null;
    }
}
