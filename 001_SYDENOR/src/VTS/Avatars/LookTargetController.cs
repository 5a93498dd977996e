/*
 * Chooses and holds the transform an avatar's eye-and-head animator looks at. Init reads the slot
 * index: -1 is the camera, -2 a point ahead of the avatar, and any other value the look target of
 * the avatar in that slot. When that yields nothing, SetTarget falls back to the forward point,
 * and Init then starts idle looking around the chosen target. LookAt swaps the target and has the
 * animator look at it as a face, with the given latency.
 */
using SYDENOR.VTS.PL.SP;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public class LookTargetController : MonoBehaviour {
        Transform _forwardTarget;
        public Transform LookTarget { get; private set; }
        Camera _camera;
        int _defaultSlotIndex;
        EyeAndHeadAnimator _eyeAndHeadAnimator;
        float _nextTargetTime;

        public void Init(Camera camera, EyeAndHeadAnimator animator, int defaultSlotIndex = -1)
        {
            _camera = camera;
            _eyeAndHeadAnimator = animator;
            _defaultSlotIndex = defaultSlotIndex;
            
            Transform target = null;
            if (_defaultSlotIndex == -1)
            {
                target = _camera.GetTransform();
            }
            else if (_defaultSlotIndex == -2)
            {
                target = ForwardTarget();
            }
            else if (Singleton<ScenarioMain>.Instance != null)
            {
                VTSAvatar avatarBySlotID = Singleton<ScenarioMain>.Instance.GetAvatarBySlotID(_defaultSlotIndex);
                if (avatarBySlotID != null)
                    target = avatarBySlotID.LookTarget;
            }

            SetTarget(target);
            LookAroundIdly();
        }

        private void SetTarget(Transform target)
        {
            if (target == null)
            {
                LookTarget = ForwardTarget();
                return;
            }
            LookTarget = target;
        }

        /// <summary>
        /// Built once, sibling of this object, at the "LookTarget" child's position plus 10 units
        /// along this object's forward at creation time; it does not follow later movement. Without
        /// that child it returns null and does not cache, so later calls try again.
        /// </summary>
        public Transform ForwardTarget()
        {
            if (_forwardTarget == null)
            {
                var lt = this.transform.FindChildInHierarchy("LookTarget");
                if (lt == null)
                    return _forwardTarget;

                _forwardTarget = new GameObject("ForwardTarget").transform;
                _forwardTarget.SetParent(this.transform.parent);
                _forwardTarget.position = lt.position;
                _forwardTarget.position += this.transform.forward * 10;
            }
            return _forwardTarget;
        }

        /// <summary>
        /// A null transform makes the avatar look at the forward point.
        /// </summary>
        public void LookAt(Transform t, float latency = 0.075f)
        {
            SetTarget(t);
            _eyeAndHeadAnimator.LookAtFace(LookTarget, latency);
        }

        public void LookAroundIdly()
        {
            _eyeAndHeadAnimator.LookAtAreaAround(LookTarget);
        }

        public void LookForwardIdly()
        {
            LookTarget = ForwardTarget();
            LookAroundIdly();
        }
    }
}
