// Stand-in for WebGLSupport: the component that routes the browser's keyboard into an input field.
using UnityEngine;

namespace WebGLSupport
{
    /// <summary>
    /// Added to an input field in browser builds so that a mobile browser's on-screen keyboard
    /// types into it. Outside a browser the field receives its keys directly, so the component
    /// only marks the field.
    /// </summary>
    public class WebGLInput : MonoBehaviour
    {
    }
}
