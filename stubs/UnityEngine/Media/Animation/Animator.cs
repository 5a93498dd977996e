// Stand-in for the Unity engine: Animator and its controllers, clips and state information, kept as data.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// When an animator keeps animating although nothing sees it.
    /// </summary>
    public enum AnimatorCullingMode
    {
        AlwaysAnimate
    }

    /// <summary>
    /// Bones of a humanoid rig.
    /// </summary>
    public enum HumanBodyBones
    {
        Hips,
        LeftUpperLeg,
        RightUpperLeg,
        LeftLowerLeg,
        RightLowerLeg,
        LeftFoot,
        RightFoot,
        Spine,
        Chest,
        Neck,
        Head,
        LeftShoulder,
        RightShoulder,
        LeftUpperArm,
        RightUpperArm,
        LeftLowerArm,
        RightLowerArm,
        LeftHand,
        RightHand,
        LeftToes,
        RightToes,
        LeftEye,
        RightEye,
        Jaw
    }

    /// <summary>
    /// A recorded animation; the stand-in keeps its length only.
    /// </summary>
    public class AnimationClip : Object
    {
        /// <summary>
        /// Length in seconds.
        /// </summary>
        public float length { get; set; }
    }

    /// <summary>
    /// The state machine an animator runs.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
    }

    /// <summary>
    /// Runs another controller with some states' clips replaced.
    /// </summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>
        /// The clip that replaces the named one, or null.
        /// </summary>
        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip clip;
                return _overrides.TryGetValue(name, out clip) ? clip : null;
            }
            set { _overrides[name] = value; }
        }
    }

    /// <summary>
    /// Where an animator layer is in its current state.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal string Name;

        /// <summary>
        /// Hash of "Layer.State".
        /// </summary>
        public int fullPathHash { get; internal set; }

        /// <summary>
        /// Time in the state in lengths of its clip: the whole part counts the loops done.
        /// </summary>
        public float normalizedTime { get; internal set; }

        /// <summary>
        /// Length of the state's clip in seconds.
        /// </summary>
        public float length { get; internal set; }

        /// <summary>
        /// True when the state has this short name or this "Layer.State" name.
        /// </summary>
        public bool IsName(string name)
        {
            return name == Name || name == Animator.BaseLayerName + "." + Name;
        }
    }

    /// <summary>
    /// Plays states of a controller on a rig. Nothing moves: the animator keeps the current state,
    /// when it started (in game time), parameters and triggers. A controller has one layer,
    /// "Base Layer"; a state lasts the length of its clip, or one second without one.
    /// </summary>
    public class Animator : Behaviour
    {
        internal const string BaseLayerName = "Base Layer";

        private static readonly Dictionary<int, string> NamesByHash = new Dictionary<int, string>();

        private readonly HashSet<string> _triggers = new HashSet<string>();
        private string _stateName = string.Empty;
        private float _stateStartTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorCullingMode cullingMode { get; set; }

        public bool applyRootMotion { get; set; }

        public int layerCount
        {
            get { return runtimeAnimatorController != null ? 1 : 0; }
        }

        public string GetLayerName(int layerIndex)
        {
            return BaseLayerName;
        }

        /// <summary>
        /// A stable id for a state or parameter name.
        /// </summary>
        private static int StringToHash(string name)
        {
            int hash = 0;
            foreach (char c in name)
            {
                hash = hash * 31 + c;
            }
            NamesByHash[hash] = name;
            return hash;
        }

        /// <summary>
        /// Starts a state, at a point given in lengths of its clip (from its start when left out).
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            StringToHash(stateName);
            StringToHash(BaseLayerName + "." + stateName);
            _stateName = stateName;
            float start = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            _stateStartTime = Time.time - start * StateLength(stateName);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string name;
            if (!NamesByHash.TryGetValue(stateNameHash, out name))
            {
                return;
            }
            string prefix = BaseLayerName + ".";
            Play(name.StartsWith(prefix) ? name.Substring(prefix.Length) : name, layer, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float length = StateLength(_stateName);
            return new AnimatorStateInfo
            {
                Name = _stateName,
                fullPathHash = StringToHash(BaseLayerName + "." + _stateName),
                normalizedTime = length > 0f ? (Time.time - _stateStartTime) / length : 0f,
                length = length
            };
        }

        public void SetTrigger(string name)
        {
            _triggers.Add(name);
        }

        /// <summary>
        /// Goes back to no state, with triggers cleared.
        /// </summary>
        public void Rebind()
        {
            _stateName = string.Empty;
            _stateStartTime = Time.time;
            _triggers.Clear();
        }

        /// <summary>
        /// The transform of a humanoid bone: the first child (at any depth) whose name contains
        /// the bone's name, or null.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string boneName = humanBoneId.ToString();
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                if (child != transform && child.name.Contains(boneName))
                {
                    return child;
                }
            }
            return null;
        }

        private float StateLength(string stateName)
        {
            AnimatorOverrideController overrides = runtimeAnimatorController as AnimatorOverrideController;
            AnimationClip clip = overrides != null ? overrides[stateName] : null;
            return clip != null && clip.length > 0f ? clip.length : 1f;
        }
    }
}
