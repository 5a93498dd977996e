/*
 * Turns moods and phoneme expressions into blend shape animation for one avatar. Init builds one
 * interpolator per blend shape name found on any renderer. A mood resolves to a named expression
 * whose values get a random jitter of up to 10% and become global weights. Phoneme expressions are
 * scaled and added as offsets, and their names are tracked so ResetPhonemes can undo them. Update
 * re-sends the current mood every 1 to 5 seconds with fresh jitter. Init must run first, since
 * BlendShapesData and Interpolators stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public class BlendshapesController : MonoBehaviour
    {
        public const float DEFAULT_EXPRESSION_CHANGE_DURATION = 1.0f;
        /// <summary>
        /// Jitter range: each value is scaled by a random factor between 0.9 and 1.1.
        /// </summary>
        private const float MICROEXPRESSION_RANDOM_STRENGTH = 0.1f;
        private const float MICROEXPRESSION_CHANGE_DURATION = 0.5f;

        private EMood _mood = EMood.Neutral;
        private int _moodLevel = 0;
        public BlendshapesData BlendShapesData { get; private set; }
        public Dictionary<string, BlendshapeInterpolator> Interpolators { get; private set; }
        HashSet<string> currentPhonemeExpressions = new HashSet<string>();

        public void Init(string avatarName, BlendshapesData blendShapesData, SkinnedMeshRenderer[] skinnedMeshRenderers)
        {
            BlendShapesData = blendShapesData;

            Interpolators = new Dictionary<string, BlendshapeInterpolator>();

            var blendShapeNames = new List<string>();
            // One interpolator per name serves every renderer, so a shape that exists on several
            // meshes moves on all of them together.
            foreach (var skinMeshRenderer in skinnedMeshRenderers)
            {
                for (int i = 0; i < skinMeshRenderer.sharedMesh.blendShapeCount; ++i)
                {
                    var name = skinMeshRenderer.sharedMesh.GetBlendShapeName(i);
                    blendShapeNames.AddIfNew(name);
                }
            }

            foreach (var name in blendShapeNames)
            {
                // Names containing "Blink" rest at 10 and all other names at 0; ResetGlobalWeight
                // returns to this value.
                var defaultWeight = name.Contains("Blink") ? 10f : 0f;    // this is very specific to our blendshape creation model... avoid this if possible
                if (!Interpolators.ContainsKey(name))
                {
                    Interpolators.Add(name, new BlendshapeInterpolator(this, name, skinnedMeshRenderers, defaultWeight));
                }
                else
                {
                    Utils.LogWarning($"Multiple blendshape {name} on avatar {avatarName}");
                }
            }
        }

        public void SetMood(EMood mood, int level, float changeDuration = DEFAULT_EXPRESSION_CHANGE_DURATION)
        {
            // A level of 0 or less forces Neutral, and Neutral forces level 0, so SetMood(mood, 0)
            // stores Neutral with level 0.
            _mood = level <= 0 ? EMood.Neutral : mood;
            _moodLevel = _mood == EMood.Neutral ? 0 : level;
            SetMood(GetEmotionName(), changeDuration);
        }

        public EMood CurrentMood => _mood;

        public int CurrentMoodLevel => _moodLevel;

        public void SetMood(string name, float changeDuration = DEFAULT_EXPRESSION_CHANGE_DURATION)
        {
            var values = new Dictionary<string, int>();
            values.AddRange(BlendShapesData.GetExpression(name).GetBlendshapeList());
            // For a non-neutral mood, the neutral expression's values are merged in after the
            // mood's own values; shapes in neither list keep their current global weight.
            if (_mood != EMood.Neutral)
            {
                values.AddRangeIfNew(BlendShapesData.NeutralExpression.GetBlendshapeList());
            }
            ApplyRandomValues(values, MICROEXPRESSION_RANDOM_STRENGTH);
            SetBlendShapesValues(values, changeDuration, true);
            // Restarting the countdown places the next jittered re-send 1 to 5 seconds after this
            // change.
            ResetTimeToMicroExpressions();
        }

        void ApplyRandomValues(Dictionary<string, int> values, float margin)
        {
            var keys = new List<string>(values.Keys); // allow clone state
            foreach (var key in keys)
            {
                float multiplier = UnityEngine.Random.Range(1.0f - margin, 1.0f + margin);
                // Example: 68 times 1.07 is 72.76, which rounds to 73; 100 times 1.1 rounds to 110
                // and is clamped to 100.
                values[key] = Mathf.Clamp(Mathf.RoundToInt(values[key] * multiplier), 0, 100);
            }
        }

        private void Update()
        {
            DoEmotionMicroSaccades();
        }

        float _timeToMicroExpression;
        private void DoEmotionMicroSaccades()
        {
            // The countdown starts at 0, so the first frame re-sends the current mood, which is
            // Neutral until SetMood runs.
            _timeToMicroExpression -= Time.deltaTime;
            if (_timeToMicroExpression <= 0)
            {
                SetMood(GetEmotionName(), MICROEXPRESSION_CHANGE_DURATION);
                ResetTimeToMicroExpressions();
            }
        }

        private void ResetTimeToMicroExpressions()
        {
            _timeToMicroExpression = UnityEngine.Random.Range(1f, 5f);
        }

        private string GetEmotionName()
        {
            // Non-neutral moods append "#" and the level, so level 2 gives the mood name followed
            // by "#2"; Neutral and NULL use the bare name.
            var name = _mood.ToString();
            if (_mood != EMood.NULL && _mood != EMood.Neutral)
            {
                name += "#" + _moodLevel.ToString();
            }
            return name;
        }

        public void AddOffset(string expressionName, float weight, float changeDuration = DEFAULT_EXPRESSION_CHANGE_DURATION)
        {
            AddOffset(BlendShapesData.GetExpression(expressionName), weight, changeDuration);
        }

        public void AddOffset(BlendshapesExpression expression, float weight, float changeDuration = DEFAULT_EXPRESSION_CHANGE_DURATION)
        {
            if (expression != null)
            {
                // Re-applying an active expression first zeroes its shapes' offset targets, so the
                // new weights replace the old ones: two calls with a value of 100 end at a target
                // of 100, not 200.
                if (currentPhonemeExpressions.Contains(expression.Name.Value))
                {
                    ResetOffsets(expression, changeDuration);
                }
                // Each value is multiplied by weight, so 70 at weight 0.5 adds 35.
                SetBlendShapesValues(expression.GetBlendshapeList(), changeDuration, false, weight);
                currentPhonemeExpressions.Add(expression.Name.Value);
            }
        }

        public void ResetPhonemes(float duration = DEFAULT_EXPRESSION_CHANGE_DURATION)
        {
            foreach (var key in currentPhonemeExpressions)
            {
                ResetOffsets(BlendShapesData.GetExpression(key), duration);
            }
            currentPhonemeExpressions.Clear();
        }

        public void SetBlendShapesValues(Dictionary<string, int> values, float changeDuration, bool global, float weight = 1.0f)
        {
            foreach (var value in values)
            {
                var blendshapeValue = (value.Value * weight);
                // Names with no interpolator, meaning shapes absent from every renderer, are
                // skipped.
                if (Interpolators.TryGetValue(value.Key, out var interpolator))
                {
                    if (global)
                    {
                        interpolator.SetGlobalWeight(blendshapeValue, changeDuration);
                    }
                    else
                    {
                        interpolator.AddOffset(blendshapeValue, changeDuration);
                    }
                }
            }
        }

        public void ResetOffsets(BlendshapesExpression expression, float changeDuration = DEFAULT_EXPRESSION_CHANGE_DURATION)
        {
            // Offsets are kept per shape, not per expression, so this also zeroes shapes that
            // other active expressions share.
            foreach (var value in expression.GetBlendshapeList())
            {
                if (Interpolators.TryGetValue(value.Key, out var interpolator))
                {
                    interpolator.ResetOffset(changeDuration);
                }
            }
        }
    }
}
