/*
 * Moves a VTSAvatar with a temporary component that animates turns and walks from coroutines. The
 * static WalkTo and TurnTo methods get or add the component, bind it to the avatar and start one
 * coroutine, kept in _coroutine. The coroutines never set the position directly: they ease _speed
 * up and down, and Update adds _speed to the position each frame. Starting a new move while one
 * runs stops the old coroutine and sets _needEndMovement, so the next coroutine first slows the
 * avatar to zero. A finished walk destroys the component, and Stop destroys it at once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    /// <summary>
    /// It will add a VTSAvatarWalkTo component on the avatar which will destroy itself once arrived
    /// However, it is possible to stop it.
    /// </summary>
    public class VTSAvatarWalkTo : MonoBehaviour
    {
        private VTSAvatar _target;
        
        private Vector3 _speed;
        
        /// <summary>
        /// Holds the three clips loaded from Resources by name prefix, e.g. "woman" + "Walk" gives
        /// "womanWalk".
        /// </summary>
        private class WalkAnims
        {
            public AnimationClip Walk { get; private set; }
            public AnimationClip TurnLeft { get; private set; }
            public AnimationClip TurnRight { get; private set; }

            public WalkAnims(string prefix)
            {
                Walk = Resources.Load<AnimationClip>(prefix + "Walk");
                TurnLeft = Resources.Load<AnimationClip>(prefix + "TurnLeft");
                TurnRight = Resources.Load<AnimationClip>(prefix + "TurnRight");
            }
        }

        private WalkAnims _anims;

        /// <summary>
        /// Shared by every instance, so each gender's clips are loaded once and then reused.
        /// </summary>
        private static WalkAnims _manAnims;
            
        private static WalkAnims _womanAnims;

        /// <summary>
        /// Start the movement 
        /// </summary>
        /// <param name="avatar"></param>
        /// <param name="position"></param>
        /// <param name="finalRotation"> Absolute rotation at the end of the movement </param>
        /// <param name="setEndRotation"> Default true. set False to keep the walking rotation</param>
        public static void WalkTo(VTSAvatar avatar, Vector3 position, Vector3 finalRotation, bool setEndRotation = true)
        {
            // Because the component is reused when present, a second call reaches the running
            // instance, and its _coroutine lets WalkTo cancel the move in progress.
            var avatarWalkTo = avatar.gameObject.GetOrAddComponent<VTSAvatarWalkTo>();
            avatarWalkTo.Init(avatar);
            avatarWalkTo.WalkTo(position, finalRotation, setEndRotation);
        }

        /// <summary>
        /// Turn the avatar without moving
        /// </summary>
        /// <param name="avatar"></param>
        /// <param name="targetLookAt"> position in the world to turn the head </param>
        public static void TurnTo(VTSAvatar avatar, Vector3 targetLookAt)
        {
            var avatarWalkTo = avatar.gameObject.GetOrAddComponent<VTSAvatarWalkTo>();
            avatarWalkTo.Init(avatar);
            avatarWalkTo.TurnTo(targetLookAt);
        }

        /// <summary>
        /// Stop the Avatar when it is moving (Walk/Turn)
        /// </summary>
        /// <param name="avatar"></param>
        public static void Stop(VTSAvatar avatar)
        {
            var component = avatar.gameObject.GetComponent<VTSAvatarWalkTo>();
            if (component)
            {
                avatar.SetWalkingState(false);
                component.StopAllCoroutines();
                // Destroying the component also stops Update, so any remaining _speed no longer
                // moves the avatar.
                Destroy(component);
            }
        }

        private void Init(VTSAvatar avatar) {
            _target = avatar;
            LoadAnimations();
        }

        private void LoadAnimations()
        {
            if (_target.Character.GetCAvatar().Gender == EGender.Woman)
            {
                if (_womanAnims == null)
                    _womanAnims = new WalkAnims("woman");
                _anims = _womanAnims;
            }
            else
            {
                if (_manAnims == null)
                    _manAnims = new WalkAnims("man");
                _anims = _manAnims;
            }
        }

        /// <summary>
        /// Walk towards the position.
        /// If it is already walking it will stop and start to another location.
        /// It is not "cumulative"
        /// </summary>
        private Coroutine WalkTo(Vector3 position, Vector3 rotation, bool setEndRotation = true)
        {
            // Stopping the previous coroutine can leave _speed non-zero, so the flag tells the new
            // coroutine to decelerate before doing anything else.
            if (_coroutine != null)
            {
                _needEndMovement = true;
                StopCoroutine(_coroutine);
            }

            _coroutine = StartCoroutine(WalkTo_coroutine(position, rotation, setEndRotation));
            return _coroutine;
        }

        private Coroutine _coroutine;

        private bool _needEndMovement;

        private IEnumerator WalkTo_coroutine(Vector3 targetPosition, Vector3 targetRotation, bool setEndRotation = true)
        {
            if (_needEndMovement)
                yield return EndMovement_coroutine();

            _target.SetWalkingState(true);

            // The direction is fixed here, so the avatar walks in a straight line along it for the
            // whole move.
            Vector3 direction = targetPosition - transform.position;

            yield return TurnTo_coroutine(direction);

            yield return new WaitForSeconds(0.5f);
            _target.PlayAnimation(_anims.Walk);

            yield return new WaitForSeconds(0.2f);
            var startPosition = transform.position;
            Vector3 targetSpeed = direction.normalized * 1.9f;
            // Ramps speed from zero to 1.9 units per second over 0.5 s with cosine easing, so the
            // average speed is half of that. The ramp covers about 0.475 units.
            yield return Animate(l => _speed = Vector3.Lerp(Vector3.zero, targetSpeed, l), 0.5f);

            // The distance covered while speeding up is used as the braking distance, because the
            // easing used for deceleration is the mirror of this ramp.
            var accelerationDistance = (transform.position - startPosition).magnitude;
            // Walks at full speed until the remaining distance is no more than the braking
            // distance, checking once per frame.
            while ((targetPosition - transform.position).magnitude > accelerationDistance)
                yield return new WaitForEndOfFrame();

            _target.StopSpecificAnimation();
            Vector3 startSpeed = _speed;
            yield return Animate(l => _speed = Vector3.Lerp(startSpeed, Vector3.zero, l), 0.5f);
            _target.SetWalkingState(false);

            _target.AddLookForwardCommand(0, 0, 0);
            if (setEndRotation)
            {
                yield return new WaitForSeconds(0.6f);
                yield return TurnTo_coroutine(Quaternion.Euler(targetRotation));
            }
            
            Destroy(this);
        }

        /// <summary>
        /// Already exits? stop and go to new rotation
        /// </summary>
        /// <param name="targetLook"></param>
        /// <returns></returns>
        private Coroutine TurnTo(Vector3 targetLook)
        {
            if (_coroutine != null)
            {
                _needEndMovement = true;
                StopCoroutine(_coroutine);
            }

            var direction = targetLook - transform.position;
            _coroutine = StartCoroutine(TurnTo_coroutine(direction));
            return _coroutine;
        }

        private IEnumerator TurnTo_coroutine(Vector3 direction)
        {
            if (_needEndMovement)
                yield return EndMovement_coroutine();
            float animationTime = 0.3f;
            Vector3 currentDirection = transform.forward;
            // Zeroing y on both vectors keeps the angle and the later rotation about the vertical
            // axis only.
            currentDirection.y = direction.y = 0;
            float angle = Vector3.SignedAngle(currentDirection, direction, Vector3.up);
            // Below 10 degrees no turn clip plays and the rotation takes the default 0.3 s. Above
            // it, the rotation starts 0.3 s into the clip and lasts the clip's length.
            if (Mathf.Abs(angle) > 10.0f)
            {
                // A positive signed angle around up is a clockwise turn seen from above, which
                // plays the right-turn clip.
                AnimationClip anim = angle > 0 ? _anims.TurnRight : _anims.TurnLeft;
                animationTime = anim.length;
                _target.PlayAnimation(anim, loop: false);
                yield return new WaitForSeconds(0.3f);
            }

            Quaternion startRotation = transform.rotation;
            // The rotation between the two flattened vectors is a yaw, and applying it to the
            // start rotation keeps the rest of the orientation.
            var rotation = Quaternion.FromToRotation(currentDirection, direction) * startRotation;
            // The start rotation is captured once, so each step interpolates from it rather than
            // from the rotation set on the previous frame.
            yield return Animate(l => { transform.rotation = Quaternion.Lerp(startRotation, rotation, l); },
                                 animationTime);
        }

        private IEnumerator TurnTo_coroutine(Quaternion rotation)
        {
            float animationTime = 0.3f;
            // Quaternion.Angle gives the unsigned angle between the two rotations, in degrees.
            float angle = Quaternion.Angle(transform.rotation, rotation);
            if (Mathf.Abs(angle) > 10.0f)
            {
                AnimationClip anim = angle < 0 ? _anims.TurnRight : _anims.TurnLeft;
                animationTime = anim.length;
                _target.PlayAnimation(anim, loop: false);
                yield return new WaitForSeconds(0.3f);
            }

            Quaternion startRotation = transform.rotation;
            yield return Animate(l => { transform.rotation = Quaternion.Lerp(startRotation, rotation, l); },
                                 animationTime);
        }

        /// <summary>
        /// Calls action with an eased phase from 0 to 1 over duration seconds, stepping once per
        /// frame after the frame ends. Phase is (cos(lerp(-π, 0, t)) + 1) / 2, so t = 0 gives 0, t
        /// = 0.5 gives 0.5 and t = 1 gives 1. Clamping makes the last call exactly 1.
        /// </summary>
        private IEnumerator Animate(Action<float> action, float duration)
        {
            var lerp = 0f;
            while (lerp < 1f)
            {
                yield return new WaitForEndOfFrame();
                lerp += Time.deltaTime / duration;
                lerp = Mathf.Clamp01(lerp);

                var phase = (Mathf.Cos(Mathf.Lerp(-Mathf.PI, 0, lerp)) + 1) / 2;
                action(phase);
            }
        }

        private IEnumerator EndMovement_coroutine()
        {
            var startSpeed = _speed;
            // Cleared first, so the turn run by a walk after this does not decelerate a second
            // time.
            _needEndMovement = false;
            _target.StopSpecificAnimation();
            yield return Animate(l => { _speed = Vector3.Lerp(startSpeed, Vector3.zero, l); }, 0.5f);
            // After stopping, the avatar waits one second before the next movement begins.
            yield return new WaitForSeconds(1f);
        }

        private void Update()
        {
            // The coroutines only change _speed, and this line turns it into motion, scaled by
            // frame time. Speed stays zero during turns.
            transform.position += _speed * Time.deltaTime;
        }
    }
}
