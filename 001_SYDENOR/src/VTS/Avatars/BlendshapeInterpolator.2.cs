/*
 * Animates one named blend shape on several skinned mesh renderers as the sum of two values. The
 * global weight starts at the default and tweens to a target; the offset tweens to its target and
 * then decays back to zero. Each value has its own coroutine on the given MonoBehaviour, so global
 * and offset changes can overlap. Every step of either coroutine writes the sum to each renderer
 * that has the shape.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public class BlendshapeInterpolator
    {
        private readonly SkinnedMeshRenderer[] _skinnedMeshRenderers;
        private string _blendShapeName;
        private float _defaultWeight;

        private float _globalWeight;
        private float _targetGlobalWeight;

        private float _offset;
        private float _targetOffset;

        private MonoBehaviour _coroutineParent;

        private Coroutine _globalCoroutine;
        private Coroutine _offsetCoroutine;

        public BlendshapeInterpolator(MonoBehaviour parent, string blendShapeName, SkinnedMeshRenderer[] skinnedMeshRenderers, float defaultWeight)
        {
            _coroutineParent = parent;
            _blendShapeName = blendShapeName;
            _defaultWeight = defaultWeight;
            _skinnedMeshRenderers = skinnedMeshRenderers;

            _globalWeight = _targetGlobalWeight = _defaultWeight;
            _offset = _targetOffset = 0;
        }

        public void SetGlobalWeight(float value, float duration)
        {
            _targetGlobalWeight = value;
            GlobalProcess(duration);
        }

        public void ResetGlobalWeight(float duration)
        {
            SetGlobalWeight(_defaultWeight, duration);
        }

        public void AddOffset(float value, float duration)
        {
            // Offsets accumulate: two AddOffset(20, d) calls before a ResetOffset leave a target
            // of 40.
            _targetOffset += value;
            OffsetProcess(duration);
        }

        public void ResetOffset(float duration)
        {
            _targetOffset = 0;
            OffsetProcess(duration);
        }

        private void GlobalProcess(float duration)
        {
            // Only one global tween runs at a time; stopping the old one keeps two loops from
            // writing _globalWeight on the same frame.
            _coroutineParent.StopCoroutineIfNotNull(ref _globalCoroutine);

            // A zero duration jumps straight to the target and applies it without starting a
            // coroutine.
            if (duration == 0)
            {
                _globalWeight = _targetGlobalWeight;
                Apply();
                return;
            }
            _globalCoroutine = _coroutineParent.StartCoroutine(GoToGlobalValue(duration));
        }

        public IEnumerator GoToGlobalValue(float duration)
        {
            var currentTime = 0f;

            // Starting from the current weight lets an interrupted tween carry on from where it
            // stopped instead of jumping.
            var startValue = _globalWeight;

            while (currentTime < duration)
            {
                currentTime += Time.deltaTime;
                // Clamp01 caps the last step: with duration 1 and frames at 0.6 and 1.2 seconds,
                // the ratios are 0.6 and 1, so the tween ends exactly on the target.
                _globalWeight = Mathf.Lerp(startValue, _targetGlobalWeight, Mathf.Clamp01(currentTime / duration));
                Apply();
                yield return null;
            }
        }

        private void OffsetProcess(float duration)
        {
            _coroutineParent.StopCoroutineIfNotNull(ref _offsetCoroutine);

            if (duration == 0)
            {
                _offset = _targetOffset;
                Apply();
                return;
            }
            _offsetCoroutine = _coroutineParent.StartCoroutine(GoToOffsetValue(duration));
        }

        public IEnumerator GoToOffsetValue(float duration)
        {
            var currentTime = 0f;

            var startValue = _offset;

            while (currentTime < duration)
            {
                currentTime += Time.deltaTime;
                _offset = Mathf.Lerp(startValue, _targetOffset, Mathf.Clamp01(currentTime / duration));
                Apply();
                yield return null;
            }

            // The second phase decays the offset to 0 in duration / 1.8, so a 0.9 second rise is
            // followed by a 0.5 second fall; the offset acts as a pulse, not a lasting change.
            duration /= 1.8f;
            currentTime = 0f;

            while (currentTime < duration)
            {
                currentTime += Time.deltaTime;
                _offset = Mathf.Lerp(_targetOffset, 0, Mathf.Clamp01(currentTime / duration));
                Apply();
                yield return null;
            }
        }

        private void Apply()
        {
            // The weight sent to each renderer is the plain sum with no clamp: a global weight of
            // 60 plus an offset of 50 writes 110.
            var finalWeight = _globalWeight + _offset;

            foreach (var skinMeshRenderer in _skinnedMeshRenderers)
            {
                int blendShapeIndex = skinMeshRenderer.sharedMesh.GetBlendShapeIndex(_blendShapeName);

                // some assets may not implement all the blendshapes (for example body assets don't have the complete list of blendshapes)
                if (blendShapeIndex != -1)
                {
                    skinMeshRenderer.SetBlendShapeWeight(blendShapeIndex, finalWeight);
                }
            }
        }
    }
}
