/*
 * Drives one scenario character. It loads the avatar and default pose bundles, builds the model,
 * the audio source and the blendshape, eye/head, lip-sync and look-target components, then plays
 * idle or talk clips by swapping them into two alternating override-controller states. Load must
 * be yielded before Init, and Init must run before InitLookAt, because each uses fields the
 * previous step fills. A static per-CAvatar reference count decides when a shared bundle is
 * unloaded. Talk sets the current action, and emotion commands may pick a new pose; both feed the
 * clip-switching loop, and Update polls both timelines every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.VTS.Catalog;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public partial class VTSAvatar : MonoBehaviour
    {
        /// <summary>
        /// Setting a new value releases one reference to the previous CAvatar. When that count
        /// reaches zero, this avatar's loaded bundle is unloaded along with its assets, and the
        /// entry is removed. The new value then gains one reference. Example: two avatars share A
        /// (count 2). The first switches to B, leaving A at 1 and B at 1, so A's bundle stays
        /// loaded.
        /// </summary>
        public CAvatar AvatarRef
        {
            get => _avatarRef;
            private set
            {
                if (_avatarRef != null && _avatarRef != value && _loadedAvatar.ContainsKey(_avatarRef))
                {
                    _loadedAvatar[_avatarRef]--;

                    if (_loadedAvatar[_avatarRef] == 0)
                    {
                        if (_currentLoadedAvatar != null)
                        {
                            _currentLoadedAvatar.Unload(true);
                            _currentLoadedAvatar = null;
                        }

                        _loadedAvatar.Remove(_avatarRef);
                    }
                }

                _avatarRef = value;

                if (_avatarRef != null)
                {
                    if (!_loadedAvatar.ContainsKey(_avatarRef))
                        _loadedAvatar.Add(_avatarRef, 0);

                    _loadedAvatar[_avatarRef]++;
                }
            }
        }

        /// <summary>
        /// Shared by every VTSAvatar; it counts how many of them hold each CAvatar in AvatarRef.
        /// Only the AvatarRef setter changes it.
        /// </summary>
        private static Dictionary<CAvatar, int> _loadedAvatar = new Dictionary<CAvatar, int>();
        
        public string AvatarName => Character.Name.Value;
        public Character Character { get; private set; }
        public ContextCharacter ContextCharacter { get; private set; }
        
        private CAvatar _avatarRef;
        private AssetBundle _currentLoadedAvatar;
        public Camera _camera;
        private EPosture _posture;
        /// <summary>
        /// The shadow is rebuilt only when the assigned posture differs from the current one.
        /// </summary>
        public EPosture Posture
        {
            get => _posture;
            set
            {
                var changed = _posture != value;
                _posture = value;

                if (changed)
                    ApplyShadow();
            }
        }
        public LipSyncController LipSyncController { get; private set; }
        public Transform LookTarget { get; private set; }

        private CharacterSlot _slot;
        private int _slotIndex;
        private GameObject _instance;
        private AudioSource _audioSource;
        private Animator _animator;
        private bool _hasCustomAnimator;
        private bool _needRefreshController;
        private AnimatorOverrideController _overrideController;
        private EyeAndHeadAnimator _eyeAndHeadAnimator;
        private BlendshapesController _blendshapesController;
        private LookTargetController _lookTargetController;
        private GameObject _shadow;
        private bool _paused;
        private CPose _currentPose;
        private const float MIN_CHANGE_ANIM_DELAY = 1f;
        /// <summary>
        /// True for one second after each clip switch; ChangeAnim_coroutine waits while it is set.
        /// </summary>
        private bool _isDelayRunning;
        /// <summary>
        /// Cleared at each switch and set again when WaitAnimDelay's timer ends or by
        /// ForceAnimationSwitchable. UpdateAnimation and ChangeAnim_coroutine switch clips only
        /// while it is true.
        /// </summary>
        private bool _isAnimSwitchable = true;
        /// <summary>
        /// Set by PlayAnimation so that ordinary ChangeAnim requests cannot replace the requested
        /// clip. It stays true after a switch only while looping.
        /// </summary>
        private bool _isNextAnimationForced;
        private bool _isPoseLocked;
        private bool _isAnimLooping;
        private bool _isAnimWalking;
        /// <summary>
        /// Returned by GetNextAnimation as long as _isAnimLooping is set.
        /// </summary>
        private AnimationClip _loopAnim;
        private bool _headLocked;
        private Coroutine _changeAnimCoroutine;
        private Coroutine _waitAnimDelayCoroutine;
        private Coroutine _waitLoopDurationCoroutine;
        /// <summary>
        /// Callbacks run and cleared at the start of the next clip switch; PlayAnimation queues its
        /// end callback here.
        /// </summary>
        private HashSet<Action> _execOnNextAnimChange;
        private Coroutine _talkCoroutine;
        private AnimationData.EAction _currentAction;
        private bool _stopTalk;
        /// <summary>
        /// Incremented by each Coroutine_Talk. An older talk compares its own id with this one and
        /// exits once a newer talk has started.
        /// </summary>
        private int _talkId;
        /// <summary>
        /// True from playback start until CheckEndTalking finishes. A new talk yields up to three
        /// extra frames while it is set.
        /// </summary>
        private bool _waitingTalkEnd;
        private CharacterLookTimeline _lookTimeline = new CharacterLookTimeline();
        private EmotionTimeline _emotionTimeline = new EmotionTimeline();
        
        /// <summary>
        /// Activates the object and returns the loading coroutine, so the caller can yield on it
        /// before calling Init.
        /// </summary>
        public Coroutine Load(Character character, ContextCharacter contextCharacter, CharacterSlot slot)
        {
            gameObject.SetActive(true);
            return StartCoroutine(Load_coroutine(character, contextCharacter, slot));
        }

        /// <summary>
        /// Assigns the character data and the reference-counted AvatarRef, then loads the default
        /// pose bundle before the avatar bundle. If the catalog has no avatar for the ID, it stops
        /// early and Init later only logs a warning.
        /// </summary>
        private IEnumerator Load_coroutine(Character character, ContextCharacter contextCharacter, CharacterSlot slot)
        {
            Character = character;
            ContextCharacter = contextCharacter;
            AvatarRef = CatalogManager.GetAvatar(character.AvatarID.Value);
            // Assigning Posture here builds or removes the shadow even when no avatar is found.
            Posture = slot.Posture.Value;
            _slot = slot;

            if (AvatarRef == null)
                yield break;

            _currentPose = CatalogManager.GetDefaultPose(AvatarRef.Gender, Posture, AvatarRef.BaseModel);
            yield return CatalogManager.Instance.LoadBundle(_currentPose);
            yield return CatalogManager.Instance.LoadBundle(AvatarRef);
            // Kept so the AvatarRef setter can unload this bundle once no VTSAvatar references it.
            _currentLoadedAvatar = AvatarRef.bundle as AssetBundle;
        }

        public void Init(Camera camera, int slotIndex)
        {
            // Without a CAvatar or a loaded bundle, nothing is built: _instance and _animator stay
            // null, and UpdateAnimation and InitLookAt then return early.
            if (AvatarRef == null || _currentLoadedAvatar == null)
            {
                Utils.LogWarning("Couldn't load CAvatar with Avatar ID : " + Character.AvatarID.Value);
                return;
            }

            _camera = camera;
            // This set is only created here, so clip switches depend on Init having run.
            _execOnNextAnimChange = new HashSet<Action>();
            _slotIndex = slotIndex;

            // The timelines call these when their active command changes; Update drives them
            // through Check.
            _emotionTimeline.OnCommandChange = OnEmotionChange;
            _lookTimeline.OnCommandChange = OnLookTargetChange;

            transform.position = _slot.Position.Value;
            transform.rotation = Quaternion.Euler(_slot.Rotation.Value);

            // The model prefab is the first GameObject in the bundle whose name contains "_tmp".
            var prefab = _currentLoadedAvatar.LoadAllAssets<GameObject>().First(s => s.name.Contains("_tmp"));
            if (prefab == null)
                Utils.LogError(_currentLoadedAvatar.name + " - Failed to load gameObject from bundle...");

            // Same for text assets: FirstOrDefault() returns null on a bundle with no TextAsset,
            // which sends it to the fallback branch.
            var blendshapesJson = _currentLoadedAvatar.LoadAllAssets<TextAsset>().FirstOrDefault();
            var vtsData = PersistentSingleton<VTSEngine>.Instance.ApplicationData;
            // The blendshape mapping comes from a TextAsset in the bundle when there is one.
            // Otherwise the application defaults are used: the 1_9 set for V2015 and the 2_0 set
            // for any other base model.
            BlendshapesData blendshapesData;
            if (blendshapesJson != null)
            {
                blendshapesData = new BlendshapesData();
                blendshapesData.Create(DataFactory.CreateFromJson(blendshapesJson.text));
            }
            else
                blendshapesData = AvatarRef.BaseModel == EBaseModel.V2015 ? vtsData.BlendShapesData_1_9 : vtsData.BlendShapesData_2_0;
            blendshapesData.CompleteWithDefaultMapping(AvatarRef.BaseModel);
            // Each avatar gets its own copy of the ControlerTemplate controller from Resources;
            // its State1 and State2 clips are replaced through _overrideController.
            var runtimeController = Instantiate(Resources.Load("ControlerTemplate") as RuntimeAnimatorController);

            // _instance is reused when Init runs again on a reused avatar after Refresh, so the
            // model is instantiated only once.
            if (_instance == null)
                _instance = Instantiate(prefab);

            _instance.transform.parent = transform;
            _instance.transform.localPosition = Vector3.zero;
            _instance.transform.localRotation = Quaternion.identity;

            // Fully 3D voice: spatialBlend 1 with linear rolloff up to maxDistance 100, so the
            // volume falls to zero at 100 units.
            _audioSource = gameObject.GetOrAddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.spatialize = true;
            _audioSource.bypassEffects = false;
            _audioSource.bypassListenerEffects = false;
            _audioSource.bypassReverbZones = false;
            _audioSource.priority = 0;
            _audioSource.spatialBlend = 1.0f;
            _audioSource.maxDistance = 100f;
            _audioSource.rolloffMode = AudioRolloffMode.Linear; //0=Logarithmic,1=Linear,2=Custom
            _audioSource.volume = GetVoiceVolume();
            _overrideController = new AnimatorOverrideController {runtimeAnimatorController = runtimeController};

            // The animator is looked up once. An animator that already has a controller counts as
            // custom; the avatar then keeps its own animation, and every clip-switch method
            // returns early.
            if (_animator == null)
            {
                _animator = _instance.GetOrAddComponent<Animator>();
                _hasCustomAnimator = _animator.runtimeAnimatorController != null;
            }

            // The template override controller is assigned to non-custom animators, and assigned
            // again after Refresh. Root motion is off, so clips never move the avatar away from
            // its slot.
            if (!_hasCustomAnimator || _needRefreshController)
            {
                _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                _animator.runtimeAnimatorController = _overrideController;
                _animator.applyRootMotion = false;
                _needRefreshController = false;
            }

            // A new LookTarget is placed under the head bone with an offset that depends on the
            // base model. Other avatars aim their gaze at it through AddLookAtAvatarCommand.
            LookTarget = new GameObject("LookTarget").transform;
            _animator.GetBoneTransform(HumanBodyBones.Head).AddChildNormalized(LookTarget);
            LookTarget.localPosition = AvatarRef.BaseModel == EBaseModel.V2018 ? new Vector3(0, 0.05f, 0.0f) : new Vector3(-0.1f, 0.0f, 0.0f);
            LookTarget.localEulerAngles = Vector3.zero;
            
            var meshes = new List<SkinnedMeshRenderer>(GetComponentsInChildren<SkinnedMeshRenderer>());

            //Setup blendshapesController
            _blendshapesController = _instance.GetOrAddComponent<BlendshapesController>();
            // Only skinned meshes with at least one blendshape are passed to the blendshapes
            // controller.
            _blendshapesController.Init(AvatarRef.ID.Value, blendshapesData, meshes.FindAll(m => m.sharedMesh.blendShapeCount > 0).ToArray());

            _eyeAndHeadAnimator = _instance.GetOrAddComponent<EyeAndHeadAnimator>();
            _eyeAndHeadAnimator.Init(_blendshapesController);
            // Eyes and head start by looking around the camera, and the mood starts as Happy at
            // level 1 with no transition time.
            _eyeAndHeadAnimator.LookAtAreaAround(_camera.GetTransform());
            _blendshapesController.SetMood(EMood.Happy, 1, 0f);

            //Setup lipSyncController
            LipSyncController = _instance.GetOrAddComponent<LipSyncController>();
            LipSyncController.Init(_blendshapesController, _audioSource);

            gameObject.ResetAllShaders();
            // Clears loop, forced and head-lock state left from any earlier use of this avatar,
            // and stops any avatar walk.
            StopSpecificAnimation();
            VTSAvatarWalkTo.Stop(this);
            _currentAction = AnimationData.EAction.Idle;

            // For the first clip, the same random clip fills both states, so the State1/State2
            // alternation starts from a known state. Switching is then blocked for one second.
            if (!_hasCustomAnimator && _currentPose != null)
            {
                var anim = GetRandomAnimation();
                _overrideController["State1"] = anim;
                _overrideController["State2"] = anim;
                _animator.Rebind();
                _animator.Play("State1");
                _isDelayRunning = true;
                StartCoroutine(WaitAnimMinDelay_coroutine());
                _isAnimSwitchable = false;
                WaitAnimDelay(1f);
            }

            // The command is queued with a change duration of 0 and then raised to a 1 second
            // blend.
            var happyEmotion = AddEmotionCommand(EMood.Happy, 1, 0f, 0f, 0f);
            if (happyEmotion != null)
                happyEmotion.changeDuration = 1.0f;

            // Material colours are recorded after the model exists, so Highlight can restore them.
            SaveColors();
        }

        /// <summary>
        /// Needs Init to have built _instance. When the given slot is this avatar's own, -2 is
        /// passed instead of its index. A default look command at the controller's target is then
        /// queued with a 0.075 s change.
        /// </summary>
        public void InitLookAt(int slotIndex)
        {
            if (_instance)
            {
                var targetSlot = slotIndex;
                if (targetSlot == _slotIndex)
                    targetSlot = -2;

                _lookTargetController = _instance.GetOrAddComponent<LookTargetController>();
                _lookTargetController.Init(_camera, _eyeAndHeadAnimator, targetSlot);
                var addedCommand = AddLookCommand(_lookTargetController.LookTarget);

                if (addedCommand != null)
                    addedCommand.changeDuration = 0.075f;
            }
        }

        /// <summary>
        /// Uses the project's per-character volume when a project exists. Otherwise it returns 80%
        /// of the character's volume, or 0.8 × 0.8 = 0.64 without a context character.
        /// </summary>
        public float GetVoiceVolume()
        {
            var project = PersistentSingleton<VTSEngine>.Instance.Project;

            if (project != null)
                return project.GetVoiceVolume(ContextCharacter);

            var avatarVoiceVolume = ContextCharacter != null ? ContextCharacter.VoiceVolume.Value : 0.8f;
            return avatarVoiceVolume * 0.8f; //80% is the default voice volume
        }

        /// <summary>
        /// Does nothing on WebGL. Any old shadow is destroyed first, and a new quad shadow is added
        /// only when standing, so other postures end up with none.
        /// </summary>
        private void ApplyShadow()
        {
            if (AppInfos.WebGL)
                return;

            if (_shadow != null)
                DestroyImmediate(_shadow);

            if (_posture != EPosture.Stand)
                return;

            _shadow = GameObject.CreatePrimitive(PrimitiveType.Quad);
            transform.AddChildNormalized(_shadow);
            // Rotating 90° about X lays the quad flat on the ground under the avatar.
            _shadow.transform.localEulerAngles = new Vector3(90, 0, 0);
            var rend = _shadow.GetComponent<Renderer>();
            rend.sharedMaterial = EngineAssets.CharacterShadow;

            if (AppInfos.OpenXR)
                rend.sharedMaterial.color.SetAlpha(0.8f);
        }

        /// <summary>
        /// Emotion and look timelines are polled every frame, and their change callbacks run from
        /// here, before the animation check.
        /// </summary>
        private void Update()
        {
            _emotionTimeline.Check();
            _lookTimeline.Check();
            UpdateAnimation();
        }

        /// <summary>
        /// Used when an existing avatar is reused. It unlocks the pose, makes the next Init
        /// reassign the override controller for non-custom animators, and re-enables eye and head
        /// motion.
        /// </summary>
        public void Refresh()
        {
            _isPoseLocked = false;
            _needRefreshController = !_hasCustomAnimator;
            Enable();
        }

        public void Enable()
        {
            if (_eyeAndHeadAnimator != null)
                _eyeAndHeadAnimator.enabled = true;
        }

        /// <summary>
        /// Stops the last switch coroutine; the wait-delay timers keep running.
        /// </summary>
        public void Disable()
        {
            if (_eyeAndHeadAnimator != null)
                _eyeAndHeadAnimator.enabled = false;

            if (_changeAnimCoroutine != null)
                StopCoroutine(_changeAnimCoroutine);
        }

        private string _lastPlayedAnimation = "";

        /// <summary>
        /// A head-locked forced clip counts as specific, and random pose changes then leave it
        /// playing.
        /// </summary>
        private bool IsPlayingSpecificAnim => _headLocked;

        /// <summary>
        /// Time played is normalizedTime × length, and a switch is requested once it exceeds length
        /// − 1. Example: a 5 s clip requests one just past 4 s. After a switch, _isAnimSwitchable
        /// stays false for the switch delay, so requests do not repeat every frame.
        /// </summary>
        private void UpdateAnimation()
        {
            if (_animator == null || _hasCustomAnimator || _currentPose == null)
                return;

            var info = _animator.GetCurrentAnimatorStateInfo(GetBaseLayerIndex(_animator));
            var timePlayed = info.normalizedTime * info.length;

            if (_isAnimSwitchable && timePlayed > info.length - 1)
            {
                ChangeAnim();
            }
        }

        /// <summary>
        /// Plays the given clip ahead of random ones. Switching is opened, the last switch
        /// coroutine is stopped, and the forced flag keeps ordinary ChangeAnim calls from replacing
        /// the clip. Switching reopens after anim.length − 1 seconds, for example 2 s for a 3 s
        /// clip. execOnEnd is queued to run at the following switch, when this clip is replaced.
        /// Returns null for a custom animator or a null clip.
        /// </summary>
        public Coroutine PlayAnimation(AnimationClip anim, Action execOnEnd = null, bool headlock = false, bool loop = false, float loopDuration = 0f)
        {
            if (_hasCustomAnimator || anim == null)
                return null;
            
            ForceAnimationSwitchable();

            if (_changeAnimCoroutine != null)
            {
                StopCoroutine(_changeAnimCoroutine);
                _changeAnimCoroutine = null;
            }

            _isNextAnimationForced = true;
            SetLoop(loop, loopDuration);
            _loopAnim = loop ? anim : null;

            _headLocked = headlock;

            //2.0 start the anim after the next state is different to avoid the Play transition bug
            return ChangeAnim(anim, delayBeforeSwitch: anim.length - 1, execOnChangeEnd: () =>
            {
                if (execOnEnd != null)
                    _execOnNextAnimChange.Add(execOnEnd);
            });
        }

        /// <summary>
        /// The lock stops emotion changes from replacing the pose until Refresh or another locking
        /// call clears it. A null target picks a random pose for the current mood.
        /// </summary>
        public Coroutine SetPose(CPose target, bool locked = false)
        {
            _isPoseLocked = locked;
            return SetPose(target);
        }

        /// <summary>
        /// Uses the current mood only when the project allows emotive animations, and Neutral
        /// otherwise. It logs and returns null when the catalog has no match. Unless a head-locked
        /// clip is playing, switching is opened so the new pose's clip can start right away.
        /// </summary>
        private Coroutine SetRandomPose()
        {
            EMood mood = EMood.Neutral;
            if (PersistentSingleton<VTSEngine>.Instance.Project.AllowEmotiveAnimations.Value) //if emotive anims are enabled
                mood = _blendshapesController.CurrentMood;

            CPose target = CatalogManager.GetRandomPose(AvatarRef.Gender, Posture, AvatarRef.BaseModel, mood, _blendshapesController.CurrentMoodLevel);

            if (target == null)
            {
                Utils.LogWarning("Unable to find any CPose for this type : "
                                 + AvatarRef.Gender + ", "
                                 + Posture + ", "
                                 + AvatarRef.BaseModel + ", "
                                 + mood + ", "
                                 + _blendshapesController.CurrentMoodLevel);
                return null;
            }

            if (!IsPlayingSpecificAnim)
                ForceAnimationSwitchable();

            return SetPose(target);
        }

        /// <summary>
        /// A null pose falls back to a random pose.
        /// </summary>
        private Coroutine SetPose(CPose pose)
        {
            if (pose == null)
                return SetRandomPose();

            return StartCoroutine(SetPose_coroutine(pose));
        }

        /// <summary>
        /// Only a different pose instance loads its bundle and triggers a switch; passing the
        /// current pose does nothing. A head-locked clip keeps playing, and the new pose's clips
        /// are used at the next switch.
        /// </summary>
        private IEnumerator SetPose_coroutine(CPose pose)
        {
            if (!ReferenceEquals(pose, _currentPose))
            {
                _currentPose = pose;
                yield return CatalogManager.Instance.LoadBundle(_currentPose);
                
                if (!IsPlayingSpecificAnim)
                    ChangeAnim(); //switch to next anim of new array
            }
        }

        /// <summary>
        /// A positive duration starts a timer that ends the loop; with 0 the loop lasts until
        /// StopSpecificAnimation.
        /// </summary>
        private void SetLoop(bool loop, float duration = 0)
        {
            _isAnimLooping = loop;

            if (loop && duration > 0)
                WaitLoopDuration(duration);
        }

        /// <summary>
        /// Cancels the loop timer, clears loop, forced and head-lock state, opens switching and
        /// moves to a random clip of the current action.
        /// </summary>
        public void StopSpecificAnimation()
        {
            if (_waitLoopDurationCoroutine != null)
                StopCoroutine(_waitLoopDurationCoroutine);

            ForceAnimationSwitchable();
            
            _isAnimLooping = false;
            _isNextAnimationForced = false;
            _headLocked = false;
            ChangeAnim();
        }

        /// <summary>
        /// Picks the loop clip while looping and a random clip otherwise; switching is blocked for
        /// 1 s after it starts.
        /// </summary>
        private Coroutine ChangeAnim()
        {
            if (_hasCustomAnimator)
                return null;

            AnimationClip newAnim = GetNextAnimation();
            return ChangeAnim(newAnim, delayBeforeSwitch: 1f);
        }

        /// <summary>
        /// Once any switch coroutine has been started, a request is dropped and null is returned in
        /// two cases: the forced flag is set without looping, or a loop is active and the request
        /// is for a different clip. Otherwise the earlier coroutine is stopped and replaced, so at
        /// most one switch runs at a time.
        /// </summary>
        private Coroutine ChangeAnim(AnimationClip anim, float delayBeforeSwitch = 1f, Action execOnChangeEnd = null)
        {
            if (_changeAnimCoroutine != null)
            {
                if ((_isNextAnimationForced && !_isAnimLooping)
                    || ( _isAnimLooping && anim != _loopAnim))
                {
                    return null;
                }

                StopCoroutine(_changeAnimCoroutine);
                _changeAnimCoroutine = null;
            }

            _changeAnimCoroutine = StartCoroutine(ChangeAnim_coroutine(anim, delayBeforeSwitch, execOnChangeEnd));
            return _changeAnimCoroutine;
        }

        /// <summary>
        /// Waits until switching is allowed and the 1 s minimum gap has passed, then blocks both
        /// again: _isDelayRunning for 1 s and _isAnimSwitchable for delayBeforeSwitch. Queued
        /// callbacks run before the new clip is assigned.
        /// </summary>
        private IEnumerator ChangeAnim_coroutine(AnimationClip anim, float delayBeforeSwitch = 1f, Action execOnChangeEnd = null)
        {
            if (anim == null)
            {
                Utils.LogWarning("TRY TO CHANGE ANIM TO NULL !");
                yield break;
            }

            while (!_isAnimSwitchable || _isDelayRunning)
                yield return null;

            _isDelayRunning = true;
            StartCoroutine(WaitAnimMinDelay_coroutine());
            _isAnimSwitchable = false;
            WaitAnimDelay(delayBeforeSwitch);

            var layerIndex = GetBaseLayerIndex(_animator);

            foreach (var action in _execOnNextAnimChange)
                action();

            _execOnNextAnimChange.Clear();

            var info = _animator.GetCurrentAnimatorStateInfo(layerIndex);
            // The clip goes into whichever state is not playing. Rebind resets the animator, so
            // the current state is restored at its normalized time before switchState is
            // triggered.
            var nextName = info.IsName("State1") ? "State2" : "State1";
            _overrideController[nextName] = anim;
            _animator.Rebind();
            _animator.Play(info.fullPathHash, layerIndex, info.normalizedTime);
            _animator.SetTrigger("switchState");

            // The head lock survives only for forced clips. Head and eye weights drop to 0.001 for
            // a locked head or while walking; otherwise they are 0.7 for the head and 1 for the
            // eyes. The forced flag stays set only while looping, so a looping clip keeps blocking
            // other clips.
            _headLocked = _headLocked && _isNextAnimationForced;
            var noMoveHead = _headLocked || _isAnimWalking;
            _eyeAndHeadAnimator.ChangeHeadWeight(noMoveHead ? 0.001f : 0.7f);
            _eyeAndHeadAnimator.ChangeEyeWeight(noMoveHead ? 0.001f : 1f);
            _isNextAnimationForced = _isAnimLooping;
            execOnChangeEnd?.Invoke();
        }

        private IEnumerator WaitAnimMinDelay_coroutine()
        {
            yield return new WaitForSeconds(1f);
            _isDelayRunning = false;
        }

        /// <summary>
        /// Restarting replaces any earlier timer, so the latest delay wins.
        /// </summary>
        private Coroutine WaitAnimDelay(float delay)
        {
            if (_waitAnimDelayCoroutine != null)
                StopCoroutine(_waitAnimDelayCoroutine);

            _waitAnimDelayCoroutine = StartCoroutine(WaitAnimDelay_coroutine(delay));
            return _waitAnimDelayCoroutine;
        }

        private IEnumerator WaitAnimDelay_coroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            _isAnimSwitchable = true;
        }

        /// <summary>
        /// Restarting replaces any earlier loop timer.
        /// </summary>
        private Coroutine WaitLoopDuration(float duration)
        {
            if (_waitLoopDurationCoroutine != null)
                StopCoroutine(_waitLoopDurationCoroutine);

            _waitLoopDurationCoroutine = StartCoroutine(WaitLoopDuration_coroutine(duration));
            return _waitLoopDurationCoroutine;
        }

        /// <summary>
        /// Ends the loop and the forced state; the loop clip plays on until the next switch.
        /// </summary>
        private IEnumerator WaitLoopDuration_coroutine(float duration)
        {
            yield return new WaitForSeconds(duration);
            _isAnimLooping = false;
            _isNextAnimationForced = false;
        }

        private AnimationClip GetNextAnimation()
        {
            if (_isAnimLooping)
                return _loopAnim;

            return GetRandomAnimation();
        }

        private AnimationClip GetRandomAnimation()
        {
            return GetRandomAnimation(_currentAction);
        }

        /// <summary>
        /// Passes the last played clip name as the exclusion list and stores the chosen name back
        /// into _lastPlayedAnimation. Returns null when there is no current pose.
        /// </summary>
        private AnimationClip GetRandomAnimation(AnimationData.EAction action)
        {
            return _currentPose?.GetRandomAnimation(action, new []{_lastPlayedAnimation}, out _lastPlayedAnimation);
        }

        /// <summary>
        /// Cancels the pending delay timer so the next switch can start at once.
        /// </summary>
        private void ForceAnimationSwitchable()
        {
            if (_waitAnimDelayCoroutine != null)
                StopCoroutine(_waitAnimDelayCoroutine);

            _isAnimSwitchable = true;
        }

        /// <summary>
        /// While walking, the next switch keeps the head and eye weights low.
        /// </summary>
        public void SetWalkingState(bool state)
        {
            _isAnimWalking = state;
        }

        /// <summary>
        /// Only sets a flag; the talk coroutines check _stopTalk and end on their own.
        /// </summary>
        public void StopAvatarTalk()
        {
            if (_talkCoroutine != null)
                _stopTalk = true;
        }

        /// <summary>
        /// When a talk coroutine has been started before, the new talk goes through
        /// CoroutineAutoCutOffToTalk, which stops the current one first. _talkCoroutine is never
        /// cleared, so every talk after the first takes that route.
        /// </summary>
        public Coroutine Talk(string filePathWithoutExtension, float estimatedDuration, Action executeOnLoad, TalkEndDelay endDelay)
        {
            if (_talkCoroutine != null)
            {
                _talkCoroutine = StartCoroutine(CoroutineAutoCutOffToTalk(estimatedDuration, filePathWithoutExtension, executeOnLoad, endDelay));
                return _talkCoroutine; // конец задержки не возможен при подрезке
            }

            _talkCoroutine = StartCoroutine(Coroutine_Talk(estimatedDuration, filePathWithoutExtension, executeOnLoad, endDelay));
            return _talkCoroutine;
        }

        /// <summary>
        /// Flags the old talk and waits one frame so it sees the flag before the new talk resets
        /// it. The end delay is marked passed once the new talk finishes.
        /// </summary>
        private IEnumerator CoroutineAutoCutOffToTalk(float estimatedDuration, string soundPath, Action executeOnLoad, TalkEndDelay endDelay)
        {
            StopAvatarTalk();
            yield return null;
            yield return StartCoroutine(Coroutine_Talk(estimatedDuration, soundPath, executeOnLoad, endDelay));
            if (endDelay != null)
                endDelay.passed = true; // в случае подрезки в таком случае заглушки истечения задержки
        }

        /// <summary>
        /// Takes a new id so older talks abort at their next check. It then waits one frame, plus
        /// up to three more while a previous talk is ending, before resetting the stop flag. The
        /// sound is looked up with SoundTargetExtension first and the OGG extension second.
        /// </summary>
        private IEnumerator Coroutine_Talk(float estimatedDuration, string soundPath, Action executeOnLoad, TalkEndDelay endDelay)
        {
            var talkId = ++_talkId;
            yield return null;
            for (int i=0; i<3;i++)
                if (_waitingTalkEnd)
                    yield return null;
            
            _stopTalk = false;
            
            #region Load audio file at specific path
            
            var extension = VTSEngine.SoundTargetExtension;

            var audioPath = soundPath + extension;
            var container = new AssetContainer(audioPath);
            yield return AssetManager.Instance.LoadSound(container);

            if (container.content == null)
            {
                extension = VTSEngine.SoundOGGExtension;
                audioPath = soundPath + extension;
                container = new AssetContainer(audioPath);
                yield return AssetManager.Instance.LoadSound(container);
            }
            
            // Aborts if the talk was stopped or superseded during loading.
            if (_stopTalk || talkId != _talkId) yield break;

            #endregion

            _audioSource.clip = container.content as AudioClip;

            if (_audioSource.clip != null)
            {
                // Waits until the clip reports a length. Lip sync then uses the lipsync manager's
                // text, or a generated track of the same length when that text is empty.
                _audioSource.clip.LoadAudioData();

                _audioSource.volume = PersistentSingleton<VTSEngine>.Instance.Project.GetVoiceVolume(ContextCharacter);

                while (_audioSource.clip.length <= 0)
                {
                    yield return null;

                    if (_stopTalk || talkId != _talkId) yield break;
                }

                var length = _audioSource.clip.length;
                #region Apply LipSync for this speak
                
                AssetManager.TextContainer textContainer = new AssetManager.TextContainer();
                yield return StartCoroutine(LipsyncManager.Instance.GetLipsync(soundPath, textContainer));

                if (_stopTalk || talkId != _talkId) yield break;

                if (!string.IsNullOrEmpty(textContainer.text))
                    LipSyncController.PlayLipSync(textContainer.text, length);
                else
                    LipSyncController.PlayLipSync(LipSyncGenerator.GenerateFakeLipSync(length), length);
                
                #endregion
            }

            #region Play audiosource, define anim and start blendshapes, end delay excecution (if delay was defined), and apply animations(anim/pose)
            // Playback waits while paused. Without a clip, estimatedDuration replaces the clip
            // length for lip sync and timing.
            while (_paused)
                yield return new WaitForEndOfFrame();
                
            _audioSource.Play();
            _waitingTalkEnd = true;

            var fakeDurationForLipsync = _audioSource.clip == null ? estimatedDuration : _audioSource.clip.length;
            var endTalking = StartCoroutine(CheckEndTalking(fakeDurationForLipsync: fakeDurationForLipsync, endDelay));

            // Talks under 2 s keep idle clips and longer ones use talk clips. executeOnLoad runs
            // after playback has started.
            _currentAction = fakeDurationForLipsync < 2 ? AnimationData.EAction.Idle : AnimationData.EAction.Talk;
            ChangeAnim();
            executeOnLoad?.Invoke();

            yield return endTalking; // end waiting for end talk
            #endregion
        }

        /// <summary>
        /// Waits until the voice ends or is stopped; without a clip, it waits until the duration
        /// has passed on the DSP clock. It then stops lip sync and audio, destroys the clip,
        /// returns to idle and clears _waitingTalkEnd, and finally handles the end delay.
        /// </summary>
        private IEnumerator CheckEndTalking(float fakeDurationForLipsync, TalkEndDelay endDelay)
        {
            float duration;

            if (_audioSource.clip == null)
            {
                duration = fakeDurationForLipsync;
                LipSyncController.PlayLipSync(LipSyncGenerator.GenerateFakeLipSync(duration), duration, false);
            }
            else
                duration = _audioSource.clip.length;

            var dspTime = AudioSettings.dspTime;
            var endTime = dspTime + duration;

            if (_audioSource.clip == null)
            {
                // In the last 2 s of a clip-less talk the action turns to idle, so a clip switch
                // then picks idle clips.
                var timePlayedAudio = 0f;

                while (_paused || AudioSettings.dspTime < endTime && !_stopTalk && (_audioSource.clip == null || _audioSource.isPlaying))
                {
                    // While paused, the end time moves forward by the DSP time elapsed since the
                    // last frame.
                    if (_paused)
                        endTime += AudioSettings.dspTime - dspTime;
                    dspTime = AudioSettings.dspTime;

                    // условие проверки звука звука
                    if (timePlayedAudio > duration - 2)// temporary talk
                        _currentAction = AnimationData.EAction.Idle;

                    timePlayedAudio += Time.deltaTime;
                    UpTime(timePlayedAudio);
                    yield return null;
                }
            }
            else
            {
                // проверка остатка звука, оставшегося от подрезки (а возможно и без подрезки) + учёт паузы
                while (_paused || _audioSource.isPlaying && !_stopTalk)
                {
                    UpTime(_audioSource.time);
                    yield return null; //wait till last audio second
                }
            }

            // StopLipSync is told whether the talk was stopped early.
            LipSyncController.StopLipSync(_stopTalk);
            _audioSource.Stop();

            if (_audioSource.clip != null)
                Destroy(_audioSource.clip);

            _currentAction = AnimationData.EAction.Idle;
            ChangeAnim();
            _waitingTalkEnd = false;
            
            // end delay (if has true endDelay)
            if (endDelay != null)
            {
                if(!_stopTalk)// задержка испольняется в случае подрезки только после разговора
                {
                    // A positive end delay is waited out only after a talk that was not stopped;
                    // passed is set in every case afterwards.
                    if (endDelay.duration > 0)
                    {
                        yield return new WaitForSeconds(endDelay.duration);
                    }
                }
                endDelay.passed = true;
            }

            // A negative end delay marks passed that many seconds before the end. Example:
            // duration 6 with delay −1.5 passes once time exceeds 4.5.
            void UpTime(float time) // проверяется возможность активации задержки
            {
                if (endDelay != null && endDelay.duration < 0 && !endDelay.passed) // проверка возможности срабатывания (< 0 - это тот случай, когда завершение задержки зависит от момента окончания звукового файла или отрывок зафиксированной длительности)
                    if (duration + endDelay.duration < time) // sum = local audio duration + observer(locked) duration < current time
                        endDelay.passed = true;
            }
        }

        /// <summary>
        /// Resuming also reapplies the voice volume, so volume changes made during the pause take
        /// effect.
        /// </summary>
        public void SetPaused(bool paused)
        {
            _paused = paused;

            if (_paused)
            {
                _audioSource.Pause();
            }
            else
            {
                _audioSource.UnPause();
                _audioSource.volume = GetVoiceVolume();
            }
        }

        /// <summary>
        /// Returns null until InitLookAt has created the look controller; callers may adjust the
        /// returned command, for example its changeDuration.
        /// </summary>
        public CharacterLookCommand AddLookCommand(Transform target, bool focused = false, float delay = 0, float duration = 0, int priority = 0, float changeDuration = 0.075f)
        {
            if (_lookTargetController == null)
                return null;

            var newLookCommand = new CharacterLookCommand(target, focused, delay, duration, changeDuration, priority);
            _lookTimeline.AddCommand(newLookCommand);

            return newLookCommand;
        }

        /// <summary>
        /// A null command turns the gaze back to the camera, and unfocused commands also start idle
        /// look-around.
        /// </summary>
        private void OnLookTargetChange(CharacterLookCommand command)
        {
            if (command == null)
            {
                LookAtTarget();
                return;
            }

            LookAtTarget(command.target, command.changeDuration);

            if (!command.focused)
                SetLookAround();
        }

        /// <summary>
        /// A null target means the camera.
        /// </summary>
        private void LookAtTarget(Transform target = null, float changeDuration = 0.075f)
        {
            if (_lookTargetController == null)
                return;

            if (target == null)
                target = _camera.GetTransform();

            _lookTargetController.LookAt(target, changeDuration);
        }

        public void SetLookAround()
        {
            if (_lookTargetController == null)
                return;

            _lookTargetController.LookAroundIdly();
        }

        public void AddLookForwardCommand(float delay = 0, float duration = 0, int priority = 0)
        {
            if (_lookTargetController == null)
                return;

            AddLookCommand(_lookTargetController.ForwardTarget(), delay: delay, duration: duration, priority: priority);
        }

        /// <summary>
        /// Ignored for non-playable slots and for this avatar itself, and the slot decides whether
        /// the target index may be looked at. A null target uses index −1 and a null transform,
        /// which LookAtTarget turns into the camera.
        /// </summary>
        public void AddLookAtAvatarCommand(VTSAvatar target = null, float delay = 0, float duration = 0, int priority = 0, float latency= 0.075f  )
        {
            if (!_slot.IsPlayableAvatar.Value || target == this)
                return;

            var targetIndex = target == null ? -1 : target._slotIndex;

            if (!_slot.CanLookAt(targetIndex))
                return;

            if (target != null)
                AddLookCommand(target.LookTarget, true, delay, duration, priority, changeDuration: latency);
            else
                AddLookCommand(null, true, delay, duration, priority, changeDuration: latency);
        }

        public void ResetLookAt(float delay, int priority)
        {
            StartCoroutine(ResetLookAt_coroutine(delay, priority));
        }

        /// <summary>
        /// The delay is counted in scaled time, so it does not advance while Time.timeScale is 0.
        /// Afterwards, look commands of that priority are removed.
        /// </summary>
        private IEnumerator ResetLookAt_coroutine(float delay, int priority)
        {
            var time = Time.time;

            while (Time.time < time + delay)
            {
                yield return new WaitForEndOfFrame();
            }

            _lookTimeline.RemoveCommands(priority);
        }

        /// <summary>
        /// Data levels are 1-based: level 1 becomes 0, and a data level of 0 becomes −1, which the
        /// other overload ignores.
        /// </summary>
        public EmotionCommand AddEmotionCommand(EmotionInfo emotion, float changeDuration = 1f)
        {
            return AddEmotionCommand(emotion.Type.Value.GetEmotionFromKey(), emotion.Level.Value - 1, emotion.Delay.Value, emotion.Duration.Value, changeDuration);
        }

        public EmotionCommand AddEmotionCommand(EMood emotionType, int emotionLevel, float delay = 0, float duration = 0, float changeDuration = 1f)
        {
            if (emotionLevel < 0) //Ignore emotion == 0
                return null;

            var emoCommand = new EmotionCommand(emotionType, emotionLevel, delay, duration, changeDuration);
            _emotionTimeline.AddCommand(emoCommand);

            return emoCommand;
        }

        /// <summary>
        /// When no emotion is active, the mood returns to Neutral at level 0.
        /// </summary>
        private void OnEmotionChange(EmotionCommand newEmotion)
        {
            if (newEmotion == null)
            {
                SetMood(EMood.Neutral, 0);
                return;
            }

            SetMood(newEmotion.type, newEmotion.level, newEmotion.changeDuration);
        }

        /// <summary>
        /// Compares against the current mood before applying the new one. A new pose is picked only
        /// when the pose is unlocked and emotive animations are on.
        /// </summary>
        private void SetMood(EMood mood, int level, float changeDuration = 1f)
        {
            bool changePose = NeedDifferentEmotivePose(mood, level);

            _blendshapesController.SetMood(mood, level, changeDuration);

            if (changePose && !_isPoseLocked && PersistentSingleton<VTSEngine>.Instance.Project.AllowEmotiveAnimations.Value)
            {
                SetRandomPose();
            }
        }

        /// <summary>
        /// A pose change is needed when the mood type changes, or when the level crosses between
        /// 0–1 and 2 or more. Example: Happy 1 → Happy 2 changes the pose, Happy 2 → Happy 3 does
        /// not.
        /// </summary>
        private bool NeedDifferentEmotivePose(EMood newMood, int newLevel)
        {
            if (newMood != _blendshapesController.CurrentMood)
                return true;

            var newLevelSuperior = newLevel > 1;
            var currentLevelSuperior = _blendshapesController.CurrentMoodLevel > 1;
            return newLevelSuperior != currentLevelSuperior;
        }

        /// <summary>
        /// One colour per material that has _Color, in renderer and then material order; Highlight
        /// walks the same order.
        /// </summary>
        private List<Color> _savedColors = new List<Color>();
        private static readonly Color _highlightColor = "#f6ab37".HexaToColor();

        private void SaveColors()
        {
            _savedColors.Clear();

            var meshs = GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var mesh in meshs)
                foreach (var m in mesh.sharedMaterials)
                {
                    if (m.HasProperty("_Color"))
                        _savedColors.Add(m.color);
                }
        }

        /// <summary>
        /// Walks materials in the same order as SaveColors. A highlighted colour moves 20% toward
        /// _highlightColor and then goes through Derive(1.1). Any exception is logged and the
        /// method returns.
        /// </summary>
        public void Highlight(bool highlight)
        {
            try
            {
                int index = 0;
                var meshs = GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach (var mesh in meshs)
                {
                    var mats = mesh.sharedMaterials;

                    for (int i = 0; i < mats.Length; i++)
                    {
                        if (mats[i].HasProperty("_Color"))
                        {
                            if (highlight)
                                mats[i].color = Color.Lerp(_savedColors[index], _highlightColor, 0.2f).Derive(1.1f);
                            else
                                mats[i].color = _savedColors[index];

                            index++;
                        }
                    }

                    mesh.sharedMaterials = mats;
                }
            }
            catch (Exception e)
            {
                Utils.Log("An error occured setting the avatar color...\n" + e.GetType() + " : " + e.Message);
                return;
            }
        }

        /// <summary>
        /// Returns the index of the layer named "Base Layer", or −1 when there is none.
        /// </summary>
        private int GetBaseLayerIndex(Animator animator)
        {
            for (var i = 0; i < animator.layerCount; i++)
            {
                _animator.GetCurrentAnimatorStateInfo(i);
                if (_animator.GetLayerName(i) == "Base Layer")
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Aims at head height: 1.7 for Man and 1.6 otherwise, 0.3 less when sitting, plus yOffset.
        /// The direction from the camera is scaled to length 0.8 and shifted sideways by xOffset
        /// along a temporary object's right axis. The result is relative to the camera position.
        /// </summary>
        public Vector3 GetPositionForVRUI(Transform camera, float xOffset = 0f, float yOffset = 0f)
        {
            var avatarHeight = AvatarRef.Gender == EGender.Man ? 1.7f : 1.6f;
            if (Posture == EPosture.Sit)
                avatarHeight -= 0.3f;

            avatarHeight += yOffset;
            var avatarUITarget = (transform.position + transform.up * avatarHeight) - camera.position;
            avatarUITarget = avatarUITarget.normalized * 0.8f;
            var fakeCamera = new GameObject("tmp");
            fakeCamera.transform.position = camera.position;
            fakeCamera.transform.LookAt(avatarUITarget);
            avatarUITarget += fakeCamera.transform.right * xOffset;
            Destroy(fakeCamera);

            return avatarUITarget;
        }

        public Transform GetBone(HumanBodyBones bone)
        {
            if (!_animator)
                return null;

            return _animator.GetBoneTransform(bone);
        }

        /// <summary>
        /// Clearing AvatarRef releases this avatar's reference, so the shared bundle is unloaded if
        /// this was its last user.
        /// </summary>
        private void OnDestroy()
        {
            AvatarRef = null;
        }
    }
}
