/*
 * Controls a camera in the 3D view. In LookAround mode, a pointer drag that starts over an
 * accepted area rotates the camera, with pitch clamped. Helper methods move it across the ground
 * plane, move it up and down, and turn it smoothly to face a point. A static lock counter shared
 * by every instance and an ongoing smooth turn both suspend Update. Whether a drag is accepted is
 * decided once per drag and kept in _state until the button is released.
 */
namespace SYDENOR.Navigation3D
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [RequireComponent(typeof(Camera))]
    public class CameraController : MonoBehaviour
    {
        #region Members

        /// <summary>
        /// Set to -1 whenever the button is up. On the first dragging frame it becomes 1 if the
        /// drag is accepted or 0 if not, and keeps that value for the rest of the drag.
        /// </summary>
        private int _state; // 0: inactive, 1: active, -1: unvalid

        /// <summary>
        /// A counter rather than a flag, so each nested Lock call needs its own Unlock; being
        /// static, it stops all controllers at once.
        /// </summary>
        private static int _locked; // Stop _camera actions (like rotation, movement).
        private bool _transitionOngoing;

        private bool _gravity;

        #endregion // Members

        #region Properties

        public List<GameObject> Targets { get; private set; } = new List<GameObject>();
        public EDisplacementMode Mode { get; set; }
        /// <summary>
        /// Pointer movement in pixels is multiplied by these factors, x for yaw and y for pitch.
        /// </summary>
        public Vector2 RotationSpeed360 { get; set; } = Vector2.one;	// Degrees / second
        /// <summary>
        /// When set, this alone decides whether a drag is accepted; it receives the last target, or
        /// null when there are none.
        /// </summary>
        public Func<GameObject, bool> ValidationFunc { get; set; }

        #endregion // Properties

        #region Methods

        public static void Lock()
        {
            _locked++;
        }

        public static void Unlock()
        {
            _locked--;

            // Extra Unlock calls floor the counter at zero, so a later Lock still locks.
            if (_locked < 0)
            {
                _locked = 0;
            }
        }

        public static void ForceUnlocked()
        {
            _locked = 0;
        }

        public bool IsLocked()
        {
            return _locked > 0;
        }

        public void Update()
        {
            if (this.IsLocked() || this._transitionOngoing)
            {
                return;
            }

            switch (this.Mode)
            {
                case EDisplacementMode.LookAround:
                    this.UpdateLookAround();
                    break;
                case EDisplacementMode.Free:
                    this.UpdateFree();
                    break;
                default:
                    break;
            }
        }

        private void OnPreCull()
        {
            // Clip things at infinity in UIs by resetting the culling matrix
            Camera camera = this.GetComponent<Camera>();
            Vector2 nearFar = new Vector2(camera.nearClipPlane, camera.farClipPlane);
            // Only the culling matrix is replaced, with a box about 999999 units wide on each side
            // that spans the camera's near to far range; the view projection stays as it is.
            camera.cullingMatrix = Matrix4x4.Ortho(-999999f, 999999f, -999999f, 999999f, nearFar.x, nearFar.y) *
                                   Matrix4x4.Translate(this.transform.forward*-nearFar/2) * camera.worldToCameraMatrix;
        }

        private void UpdateLookAround()
        {
            if(!InputManager.Instance.ButtonPressed(0))
            {
                this._state = (-1);
            }

            if(this._state == (-1) && InputManager.Instance.IsDragging(0))
            {
                if (this.ValidationFunc != null)
                {
                    // Acceptance is checked in this order: ValidationFunc if set, else whether the
                    // pointer lies in the last target's world rect, else whether it lies in the
                    // screen rect.
                    GameObject targetGo = this.Targets.Count > 0 ? this.Targets.GetLast() : null;
                    this._state = this.ValidationFunc(targetGo) ? 1 : 0;
                }
                else if (this.Targets.Count > 0)
                {
                    Rect rect = this.Targets.GetLast().GetComponent<RectTransform>().GetWorldRect();
                    this._state = this.ValidRect(rect)?1:0;
                }
                else
                {
                    this._state = this.ValidScreenRect()?1:0;
                }
            }

            if(this._state == 1)
            {
                // Vertical pixel movement is negated before it becomes pitch.
                this.Turn(InputManager.Instance.XAxisPixels * this.RotationSpeed360.x, -InputManager.Instance.YAxisPixels * this.RotationSpeed360.y);
            }
        }

        private void UpdateFree()
        {
        }

        public bool IsDragging()
        {
            return this._state == 1;
        }

        public void Move(float horizontal, float vertical)
        {
            Vector3 rotation = this.transform.eulerAngles;
            // Rotates the input by the yaw only, so movement stays on the horizontal plane.
            // Example: at yaw 90, vertical 1 and horizontal 0 give (1, 0, 0).
            Vector3 v = new Vector3(vertical * Mathf.Sin(rotation.y * Mathf.Deg2Rad) + horizontal * Mathf.Cos(rotation.y * Mathf.Deg2Rad), 0, vertical * Mathf.Cos(rotation.y * Mathf.Deg2Rad) - horizontal * Mathf.Sin(rotation.y * Mathf.Deg2Rad));
            this.transform.localPosition += v;
        }

        public void Turn(float horizontal, float vertical)
        {
            Vector3 v = new Vector3(vertical, horizontal, 0);

            if (PersistentSingleton<InputManager>.Instance.Mode == InputManager.InputMode.Mobile)
            {
                // On mobile the direction of rotation is inverted.
                v = -v;
            }

            // Storing the sum in a Vector2 drops z, so writing it back also resets roll to zero.
            Vector2 eulerAnglesSum = this.transform.eulerAngles + v;
            // Pitch is passed through Utils.ModCentered with 360 and clamped to [-85, 85], so it
            // never reaches straight up or down.
            eulerAnglesSum.x = Mathf.Clamp(Utils.ModCentered(eulerAnglesSum.x, 360), -85, 85);
            this.transform.eulerAngles = eulerAnglesSum;
        }

        public void VerticalMove(float height)
        {
            // Any nonzero height turns gravity off and moves by that height; with zero height and
            // gravity off, nothing happens.
            if (height != 0)
            {
                this._gravity = false;
            }
            else if (!this._gravity)
            {
                return;
            }

            float g = -9.81f;
            // Under gravity each call drops the camera by deltaTime * 10 * 9.81; at 0.02 s that is
            // about 1.96 units.
            Vector3 v = new Vector3(0, this._gravity ? Time.deltaTime * 10 * g : height, 0);
            this.transform.localPosition += v;
        }

        #endregion // Methods

        #region Tools

        public bool ValidRect(Rect rect)
        {
            return rect.Contains(CanvasCoords.ControlPos);
        }

        public bool ValidScreenRect()
        {
            return this.ValidRect(CanvasCoords.ScreenRect);
        }

        public void SmoothLookAt(Vector3 target)
        {
            // Requests are ignored while a turn is running, and the same flag pauses Update.
            if (this._transitionOngoing)
            {
                return;
            }
            this._transitionOngoing = true;

            // LookAt is applied only to read the target angles; the start rotation is then
            // restored before tweening.
            Vector3 prevRot = this.transform.localEulerAngles;
            this.transform.LookAt(target);
            Vector3 endRotation = this.transform.localEulerAngles;
            this.transform.localEulerAngles = prevRot;


            // Use the tweener to include in the process for being restored in case of back to menu:
            Tweener.Begin(this.gameObject, 0.5f).Smooth(true).AddInterpolator(new Vector3AngleInterpolator(prevRot, endRotation, new InterpSetter<Vector3>(v => this.transform.localEulerAngles = v))).SetCallback(()=> this._transitionOngoing = false);
        }

        #endregion // Tools

        /// <summary>
        /// With None, Update does nothing.
        /// </summary>
        public enum EDisplacementMode
        {
            None,
            LookAround,
            Free
        }
    }
}
