/*
 * Per-control gaze settings are read by GvrReticle when it targets the Selectable carrying this
 * component.
 */
using UnityEngine;

namespace SYDENOR
{
        public class UIVRInteraction : MonoBehaviour
        {
            [SerializeField] EVRInteraction _interactionType;
            /// <summary>
            /// When false, the reticle shows a cross instead of interacting.
            /// </summary>
            [SerializeField] bool _enable = true;
            /// <summary>
            /// This is the number of seconds the AutoClick fill takes before it submits;
            /// InstantClick ignores it.
            /// </summary>
            [SerializeField] float _timeToClick = 0.9f;
            /// <summary>
            /// Only AutoClick reads this; when false the fill runs without the circle being shown.
            /// </summary>
            [SerializeField] bool _showCircle = true;

            public EVRInteraction InteractionType
            {
                get { return _interactionType; }
                set { _interactionType = value; }
            }

            public bool Enable
            {
                get { return _enable; }
                set { _enable = value; }
            }

            public float TimeToClick
            {
                get { return _timeToClick; }
                set { _timeToClick = value; }
            }
            public bool ShowCircle
            {
                get { return _showCircle; }
                set { _showCircle = value; }
            }
        }
}
