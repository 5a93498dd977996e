/*
 * Shows a placeholder figure for one character slot and, once loaded, the slot's avatar in its
 * place. Init stores the camera, binds to the slot's observable position, rotation and posture,
 * then runs SetAvatar. SetAvatar either keeps the placeholder mesh visible or builds a VTSAvatar
 * child and hides the mesh. Every slot change re-places the figure and its floating edit sprite
 * facing the camera. A posture change also reloads the avatar. A version counter lets a newer load
 * take over from one still in flight. Selection, look commands and colour changes go to the avatar
 * when one is loaded, otherwise to the placeholder's own materials.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
	//Avatar Ghost is a GameObject which is showed in the scene when the character not loaded
	public class AvatarGhost : MonoBehaviour, ISelectableSceneElement
	{
		public static Color UI_COLOR => new Color(0.0f, 0.9f, 0.0f, 1.0f);

		/// <summary>
		/// Resources path of the base animator controller; ApplyPosture loads it again on every
		/// call.
		/// </summary>
		private const string CONTROLER_PATH	= "AvatarGhostControler";
		private Camera _camera;

		[SerializeField] private CapsuleCollider _collider;
		public CapsuleCollider Collider => _collider;
		[SerializeField]
		private GameObject _ghost;
		public GameObject Ghost => _ghost;
		[SerializeField]
		private SkinnedMeshRenderer _ghostSkinnedMeshRenderer;
		[SerializeField]
		private AnimationClip _animStand;
		[SerializeField]
		private AnimationClip _animSit;
		public int SlotID { get; set; }

		/// <summary>
		/// Character Slot currently referenced
		/// </summary>
		public CharacterSlot Slot { get; private set; }

		public AvatarGhostInfo GhostInfo { get; private set; }

		[SerializeField]
		private SpriteRenderer _editSpriteRenderer;
		public SpriteRenderer EditSpriteRenderer => _editSpriteRenderer;

		[SerializeField]
		private Sprite _addSprite;

		[SerializeField]
		private Sprite _editSprite;

		[SerializeField]	private Sprite _missingCharacterSprite;
		[SerializeField]	private Sprite _missingAvatarSprite;

		[SerializeField]
		private Transform _lookInnerTarget;
		public Transform LookTarget => _lookInnerTarget;
		
		private Animator _animator;

		/// <summary>
		/// -1 stands for "no target" while no slot is bound.
		/// </summary>
		public int TargetLookAtSlotID => Slot == null ? -1 : Slot.DefaultLookTargetSlot.Value;
		/// <summary>
		/// Normalized time saved by Hide and replayed by Show, so the pose resumes where it left
		/// off.
		/// </summary>
		private float _lastAnimTime;

		public VTSAvatar Avatar { get; private set; }
		public AvatarGhost LastLookAtTarget { get; private set; }

		public bool IsSelected { get; private set; }

		public bool IsLoading { get; private set; }

		/// <summary>
		/// Bumped by each SetAvatar call; a load that finds a different value after waiting stops
		/// without touching state.
		/// </summary>
		private int _loadVersion;

		/// <summary>
		/// The camera must be stored before the coroutine starts, because the coroutine positions
		/// the figure against it at once. The returned Coroutine lets callers yield until loading
		/// ends.
		/// </summary>
		public Coroutine Init(Camera camera, int slotID, AvatarGhostInfo ghostInfo, CharacterSlot slot)
		{
			_camera = camera;
			return StartCoroutine(Init_coroutine(slotID, ghostInfo, slot));
		}

		IEnumerator Init_coroutine(int slotID, AvatarGhostInfo ghostInfo, CharacterSlot slot)
		{
			SlotID = slotID;
			// Slot numbers are shown 1-based: slot 0 gives "Avatar 1 Container".
			gameObject.name = "Avatar " + (SlotID + 1) + " Container";

			// Drops handlers on any previous slot first, so re-initialising never leaves double
			// subscriptions.
			UnbindFromSlot();

			Slot = slot;

			Slot.Position.OnValueChanged += Position_OnValueChanged;
			Slot.Rotation.OnValueChanged += Rotation_OnValueChanged;
			Slot.Posture.OnValueChanged += Posture_OnValueChanged;

			// At the start, applying posture to emprint
			RefreshPositionToCamera();

			// The avatar load must finish before the materials are cloned below.
			yield return StartCoroutine(SetAvatar(ghostInfo));

			// let's use a clone of material for highlighting purpose
			var materials = _ghostSkinnedMeshRenderer.sharedMaterials;
			for (int i = 0; i < materials.Length; i++)
			{
				// Each renderer gets its own copy, so outline and colour changes made here do not
				// reach other objects sharing the asset.
				materials[i] = new Material(materials[i]);
			}
			_ghostSkinnedMeshRenderer.sharedMaterials = materials;

		}

		void OnDestroy()
		{
			// Unsubscribes so slot events no longer call into a destroyed component.
			UnbindFromSlot();
		}

		private void UnbindFromSlot()
		{
			if (Slot != null)
			{
				Slot.Position.OnValueChanged -= Position_OnValueChanged;
				Slot.Rotation.OnValueChanged -= Rotation_OnValueChanged;
				Slot.Posture.OnValueChanged -= Posture_OnValueChanged;
			}
		}

		void Position_OnValueChanged(IObservableValue<Vector3> sender, Vector3 oldValue, Vector3 newValue)
		{
			RefreshPositionToCamera();
		}

		void Rotation_OnValueChanged(IObservableValue<Vector3> sender, Vector3 oldValue, Vector3 newValue)
		{
			RefreshPositionToCamera();
		}

		/// <summary>
		/// Reruns SetAvatar with the current info, so the avatar is rebuilt for the new posture. A
		/// load still running from before sees the newer version and stops.
		/// </summary>
		private void Posture_OnValueChanged(IObservableValue<EPosture> sender, EPosture oldValue, EPosture newValue)
		{
			RefreshPositionToCamera();
			StartCoroutine(SetAvatar(GhostInfo));
		}

		void RefreshPositionToCamera()
		{
			RefreshPosition(_camera.GetTransform());
		}

		/// <summary>
		/// Copies the slot pose and applies the posture animation. The edit sprite is then lifted
		/// above the figure: 1.3 units when standing, 1 when sitting. With a target, the sprite
		/// moves 1 unit toward it, faces it and turns a half turn about Y. Its scale comes from the
		/// distance measured before that move: 10 units gives 0.2. Without a target, it is pushed
		/// 0.7 along world Z.
		/// </summary>
		public void RefreshPosition(Transform target)
		{
			

			transform.position = Slot.Position.Value;
			transform.eulerAngles = Slot.Rotation.Value;

			ApplyPosture(_ghost);

			var editSpriteTr = _editSpriteRenderer.transform;
			editSpriteTr.position = _ghost.transform.position;
			if (Slot.Posture.Value == EPosture.Stand)
			{
				editSpriteTr.position += new Vector3(0.0f, 1.3f, 0.0f);
			}
			else if (Slot.Posture.Value == EPosture.Sit)
			{
				editSpriteTr.position += new Vector3(0.0f, 1f, 0.0f);
			}
			if (target != null)
			{
				// Direction
				var direction = target.position - editSpriteTr.position;

				// Distance
				float distance = direction.magnitude;
				float scale = distance * 0.02f;
				editSpriteTr.position += direction.normalized * 1;
				editSpriteTr.LookAt(target.transform);
				editSpriteTr.eulerAngles += new Vector3(0, 180, 0);

				editSpriteTr.SetLocalScale(scale);
			}
			else
			{
				editSpriteTr.position += new Vector3(0.0f, 0f, 0.7f);
			}
		}

		/// <summary>
		/// Builds a new override controller on each call and swaps the "State1" clip for the stand
		/// or sit clip. For any other posture it returns after installing the controller, leaving
		/// the clip and collider unchanged.
		/// </summary>
		void ApplyPosture(GameObject target)
		{
			// no target, nothing to do
			if (target == null)
			{
				return;
			}

			// Generate override runtime controler
			RuntimeAnimatorController rac = Resources.Load(CONTROLER_PATH) as RuntimeAnimatorController;
			AnimatorOverrideController rt = new AnimatorOverrideController();
			rt.runtimeAnimatorController = rac;
			_animator = target.GetOrAddComponent<Animator>();
			_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate; // disable culling
			_animator.runtimeAnimatorController = rt;
			_animator.applyRootMotion = false;

			AnimationClip animPosture;
			float height;
			switch (Slot.Posture.Value)
			{
				case EPosture.Stand:
					animPosture = _animStand;
					height = 1.8f;
					break;
				case EPosture.Sit:
					animPosture = _animSit;
					height = 1.5f;
					break;
				default:
					return;
			}
			rt["State1"] = animPosture;
			// Rebinds so the animator picks up the new controller and clip.
			_animator.Rebind();

			// Apply animation to emprint avatar
			if (_animator.isActiveAndEnabled)
			{
				// random animation each time we change posture
				_animator.Play("State1", 0, Random.Range(0.0f, 1.0f));
			}

			// set collider properties according to posture
			_collider.height = height;
			// The centre sits at half the height, so the capsule rests on the origin: standing
			// gives height 1.8 and centre y 0.9.
			Vector3 center = _collider.center;
			center.y = _collider.height / 2;
			_collider.center = center;
		}

		/// <summary>
		/// ApplySelection runs only on a real change of state; repeated selects do nothing.
		/// </summary>
		public void HandleOnSelect()
		{
			bool hasChanged = !IsSelected;
			IsSelected = true;
			if (hasChanged)
			{
				ApplySelection();
			}
		}

		public void HandleOnDeselect()
		{
			bool hasChanged = IsSelected;
			IsSelected = false;
			if (hasChanged)
			{
				ApplySelection();
			}
		}

		/// <summary>
		/// Destroys any current avatar but keeps its layer. Null info becomes a default
		/// AvatarGhostInfo. The placeholder stays when there is no context character, or the avatar
		/// is missing, or the slot is empty. Otherwise it creates and loads a VTSAvatar under this
		/// transform.
		/// </summary>
		public IEnumerator SetAvatar(AvatarGhostInfo ghostInfo)
		{
			int version = ++_loadVersion;
			IsLoading = true;


			// -1 means there was no earlier avatar, so the new one keeps its default layer.
			int previousLayer = -1;
			if (Avatar != null)
			{
				previousLayer = Avatar.gameObject.layer;

				Destroy(Avatar.gameObject);

				Avatar = null;
			}
			GhostInfo = ghostInfo;
			if (GhostInfo == null)
			{
				// The default info has no context character, so the placeholder branch is taken.
				GhostInfo = new AvatarGhostInfo();
			}

			if (GhostInfo.ContextCharacter == null || GhostInfo.MissingAvatar || GhostInfo.EmptySlot)
			{
				_ghost.SetActive(true);
			}
			else
			{
				// Slot has a character with an attached avatar
				var avatarID = GhostInfo.Character.AvatarID.Value;
				var avatarGameObject = new GameObject("Avatar " + avatarID);
				Avatar = avatarGameObject.AddComponent<VTSAvatar>();
				avatarGameObject.transform.SetParent(transform);

				yield return Avatar.Load(GhostInfo.Character, GhostInfo.ContextCharacter, Slot);

				// A newer load has started meanwhile and owns the avatar and loading state.
				if (version != _loadVersion)
				{
					// Leaves IsLoading and the sprite to the newer load that superseded this one.
					yield break;
				}

				Avatar.Init(_camera, SlotID);

				Avatar.InitLookAt(Slot.DefaultLookTargetSlot.Value);

				if (previousLayer >= 0)
				{
					avatarGameObject.SetLayerRecursively(previousLayer);
				}

				_ghost.SetActive(false);
			}
			
			// Reapplies the current selection to whichever of avatar or placeholder is now shown.
			ApplySelection();

			RefreshEditSprite();

			IsLoading = false;
		}

		/// <summary>
		/// Priority runs missing character, then missing avatar, then add or edit by whether an
		/// avatar exists. It needs GhostInfo, which SetAvatar sets.
		/// </summary>
		public void RefreshEditSprite()
		{
			if (GhostInfo.MissingCharacter)
			{
				_editSpriteRenderer.sprite = _missingCharacterSprite;
				return;
			}
			if (GhostInfo.MissingAvatar)
			{
				_editSpriteRenderer.sprite = _missingAvatarSprite;
				return;
			}
			if (Avatar == null)
			{
				_editSpriteRenderer.sprite = _addSprite;
			}
			else
			{
				_editSpriteRenderer.sprite = _editSprite;
			}
		}

		/// <summary>
		/// With a null ghost, the avatar looks at the camera, unfocused. With another ghost that
		/// has an avatar, it looks at that ghost's look target, focused. With itself or an
		/// avatar-less ghost, it looks forward. The requested ghost is remembered in every case for
		/// LookAtPOI.
		/// </summary>
		public void LookAt(AvatarGhost ghost)
		{
			if (Avatar == null)
				return;
			LastLookAtTarget = ghost;
			if (ghost == null)
			{
				Avatar.AddLookCommand(_camera.GetTransform(), false);
			}
			else if (ghost != null && ghost != this && ghost.Avatar != null)
			{
				Avatar.AddLookCommand(ghost.LookTarget, true);
			}
			else
			{
				Avatar.AddLookForwardCommand();
			}
		}

		public void LookAtPOI(SceneryPOIGhost ghost)
		{
			if (Avatar == null)
				return;

			if (ghost == null)
			{
				// Clearing the point of interest falls back to the last ghost target.
				LookAt(LastLookAtTarget);
			}
			else
			{
				Avatar.AddLookCommand(ghost.transform, true);
			}
		}

		public void Show()
		{
			// The edit sprite stays hidden in reviewer mode.
			if (!VTSEngine.ReviewerMode)
			{
				_editSpriteRenderer.gameObject.SetActive(true);
			}
			_ghost.SetActive(!IsAvatarUsed());

			if (_animator && _animator.gameObject.activeSelf)
			{
				_animator.Play("State1", 0, _lastAnimTime);
			}

		}

		/// <summary>
		/// The animation time must be read before deactivation, because isActiveAndEnabled turns
		/// false afterwards.
		/// </summary>
		public void Hide()
		{
			// Save anim state for star object recall
			if (_animator && _animator.isActiveAndEnabled)
			{
				var info = _animator.GetCurrentAnimatorStateInfo(0);
				_lastAnimTime = info.normalizedTime;
			}


			_ghost.SetActive(false);
			_editSpriteRenderer.gameObject.SetActive(false);
		}

		private bool IsAvatarUsed()
		{
			return Avatar != null;
		}

		private void ApplySelection()
		{
			if (IsAvatarUsed())
			{
				Avatar.Highlight(IsSelected);
			}
			else
			{
				foreach (var material in _ghostSkinnedMeshRenderer.sharedMaterials)
				{
					// The outline widens from 0.02 to 0.04 while selected.
					material.SetFloat("_Outline_Width", IsSelected ? 0.04f : 0.02f);
				}
			}
		}

		static readonly Color _defaultHighlightColor = StringExtensions.HexaToColor("#FF8109FF");

		/// <summary>
		/// Config mode hides the edit sprite and tints white instead of black, both at alpha 0.75.
		/// It also uses the scene main colour for the highlight.
		/// </summary>
		public void SetConfigMode(bool configMode)
		{
			EditSpriteRenderer.gameObject.SetActive(!configMode);

			Color color = configMode ? Color.white : Color.black;
			color.a = 0.75f;
			Color highlightColor = configMode ? SYDENOR.VTS.Scene.MainColor : _defaultHighlightColor;
			foreach (var material in _ghostSkinnedMeshRenderer.sharedMaterials)
			{
				material.SetColor("_Color", color);
				material.SetColor("_Highlight_Color", highlightColor);
			}
		}

		/// <summary>
		/// Changes only the highlight colour; a later SetConfigMode call overwrites it.
		/// </summary>
		public void SetOutlineColor(Color color)
		{
			foreach (var material in _ghostSkinnedMeshRenderer.sharedMaterials)
			{
				material.SetColor("_Highlight_Color", color);
			}
		}
	}
}
