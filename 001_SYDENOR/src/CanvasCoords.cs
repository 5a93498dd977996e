/*
 * Converts screen-pixel positions and lengths into the space of the canvas this component sits on,
 * scaling by the CanvasScaler reference height over the screen height. Awake stores the canvas
 * position and reference height in static fields. The static methods give meaningful results only
 * after one instance has woken.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class CanvasCoords : MonoBehaviour
    {
        #region Attributes

        private static Vector3 _position;
        private static float _refHeight;

        #endregion
        #region Accessors

        public static Vector3 ControlPos => ConvertPos(InputManager.ControlPos);
        public static Rect ScreenRect => new Rect(ConvertPos(Vector3.zero), ConvertVector(new Vector3(Screen.width, Screen.height)));

        #endregion
        #region Core

        public void Awake()
        {
            _position = this.transform.position;
            _refHeight = this.GetComponent<CanvasScaler>().referenceResolution.y;
        }

        public static Vector3 ConvertPos(Vector3 pos)
        {
            float ratio = _refHeight / Screen.height;

            pos *= ratio;
            pos += _position;
            
            // This centres the scaled screen on the canvas position. With a reference height of
            // 1080 on a 1920x2160 screen, the ratio is 0.5, and the screen centre (960,1080)
            // becomes (480,540) plus the position minus (480,540), which is the canvas position
            // itself.
            pos -= new Vector3(Screen.width * ratio, _refHeight) / 2;

            return pos;
        }

        public static Vector3 ConvertVector(Vector3 pos)
        {
            float ratio = _refHeight / Screen.height;
            return pos * ratio;
        }

        public static float ConvertDelta(float delta)
        {
            float ratio = _refHeight / Screen.height;
            return delta * ratio;
        }

        #endregion
    }
}
