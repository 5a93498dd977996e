/*
 * A world-space UI canvas turns lazily to stay in front of a camera. Update rotates it around Y
 * only when the camera's yaw leaves a dead zone of FollowOffset degrees. ActiveFollowCamera must
 * be called with a camera before any following happens.
 */
using UnityEngine;
using UnityEngine.UI;


namespace SYDENOR
{
    public class VRUISystem : MonoBehaviour
    {
       
        [SerializeField] Canvas _canvas;
        [SerializeField] Transform _camera;
        [SerializeField] float _followOffset = 35f;
        

        public Transform CanvasTransform { get { return _canvas.transform; } }

        public CanvasScaler CanvasScaler { get{ return _canvas.GetComponent<CanvasScaler>(); } }

        public float FollowOffset
        {
            get { return _followOffset; }
            set { _followOffset = value; }
        }

        public static VRUISystem Instantiate()
        {
            return Prefabs.Instantiate<VRUISystem>();
        }

        public void ActiveFollowCamera(Transform camera)
        {
            if (_canvas != null && camera != null)
            {
                _canvas.worldCamera = camera.GetComponent<Camera>();
            }
            // The camera is stored even when null, which stops Update and SetCentered from doing
            // anything.
            _camera = camera;
        }

        protected virtual void Update()
        {
            if (_camera == null) return;


            float refAngle = _camera.eulerAngles.y;
            float currentAngle = transform.eulerAngles.y;
            MathUtils.SetAdjacentAngles(ref refAngle, ref currentAngle);

            // Example, with angles already adjacent: camera at 100°, canvas at 50°, offset 35. The
            // gap of 50 exceeds 35, so the target is 65 and this frame moves the canvas to 51.5.
            // Because the step is a fixed 10 % per frame, the speed depends on frame rate.
            if (Mathf.Abs(refAngle - currentAngle) > _followOffset)
            {
                float target = refAngle > currentAngle ? refAngle - _followOffset : refAngle + _followOffset;
                float lerp = Mathf.Lerp(currentAngle, target, 0.1f);
                SetAngle(lerp);
            }
        }

        public void SetCentered()
        {
            if (_camera == null) return;
            // This snaps to the camera yaw directly, without the dead zone or the lerp.
            SetAngle(_camera.eulerAngles.y);
        }

        private void SetAngle(float angle)
        {
            transform.eulerAngles = new Vector3(0f, angle, 0f);
        }

        public void SetCanvas(Canvas canvas)
        {
            // The previous canvas's GameObject is destroyed before the new one is taken.
            Destroy(_canvas.gameObject);
            _canvas = canvas;
        }

        public void Show(bool value)
        {
            _canvas.enabled = value;
        }
    }
}
