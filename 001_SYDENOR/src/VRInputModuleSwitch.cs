/*
 * Switches the shared event system between mouse-style and gaze input depending on whether the
 * control position lies over this UI element. Each frame it expands the element's world rect by
 * Offset on every side and, when the containment result changes, enables the standalone module and
 * disables the gaze module, or the reverse. On destroy gaze input is restored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    public class VRInputModuleSwitch : MonoBehaviour
    {
        /// <summary>
        /// Static, so the modules are looked up from EventSystem.current once and shared by all
        /// instances.
        /// </summary>
        private static StandaloneInputModule _standaloneInputModule;
        private static GazeInputModule _gazeInputModule;

        public float Offset { get; set; }

        private RectTransform _rectTransform;
        private bool _hovered = false;

        private void Start()
        {
            if (_standaloneInputModule == null)
            {
                _standaloneInputModule = EventSystem.current.GetComponent<StandaloneInputModule>();
            }

            if (_gazeInputModule == null)
            {
                _gazeInputModule = EventSystem.current.GetComponent<GazeInputModule>();
            }

            _rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            Rect rect = _rectTransform.GetWorldRect();
            // Example: a rect at (10, 20) sized 100x50 with Offset 5 becomes (5, 15) sized 110x60.
            rect.x -= Offset;
            rect.y -= Offset;
            rect.width += Offset * 2;
            rect.height += Offset * 2;

            bool hovered = rect.Contains(CanvasCoords.ControlPos);

            if (hovered != _hovered)
            {
                _hovered = hovered;

                if (_standaloneInputModule != null)
                {
                    _standaloneInputModule.enabled = _hovered;
                }

                if (_gazeInputModule != null)
                {
                    _gazeInputModule.enabled = !_hovered;
                }
            }
        }

        private void OnDestroy()
        {
            if (_standaloneInputModule != null)
            {
                _standaloneInputModule.enabled = false;
            }

            if (_gazeInputModule != null)
            {
                _gazeInputModule.enabled = true;
            }
        }
    }
}
