using UnityEngine;

namespace SYDENOR.VTS
{
    /// <summary>
    /// Shows a pointing-hand cursor while hovering a link.
    /// </summary>
    public class WebLinkCursor : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            UIMouseOn uiMouse = gameObject.GetOrAddComponent<UIMouseOn>();
            uiMouse.CursorOnHover = EngineAssets.PointingHandCursor;
            // The offset moves the cursor hotspot toward the fingertip of the hand image.
            uiMouse.CursorOffset = new Vector2(6f, 0f);
        }
    }
}
