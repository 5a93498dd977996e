/*
 * Wraps a SceneryMedia in a selectable container that follows a MediaSlot. Init subscribes to the
 * slot's position, rotation and size events, loads the media, copies the media's world pose onto
 * this object, and stores the camera. After that, each slot change re-applies the slot's values
 * and moves the edit sprite between this object and the camera, scaled with distance. Selection,
 * Show, Hide and config mode only change the highlight image's alpha and which child objects are
 * active. Slot events that arrive before the first Init finishes are ignored, because no camera is
 * stored yet.
 */
using System.Collections;
using SYDENOR.VTS.Medias;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR.VTS.SceneMedia
{
	public class SceneryMediaGhost : MonoBehaviour, ISelectableSceneElement
	{
		[SerializeField] private SceneryMedia _sceneryMedia;
		[SerializeField] private Image _activeOnSelect;
		[SerializeField] private SpriteRenderer _editSpriteRenderer;
		[SerializeField] private Sprite _addSprite;
		[SerializeField] private Sprite _editSprite;
		[SerializeField] private Button _editButton;
		[SerializeField] private Collider _collider;
		[SerializeField] private GameObject _configDisplay;
		[SerializeField] private Transform _bottom;

		public static Color UIColor => Scene.MainColor;

		/// <summary>
		/// Stays null until the end of Init_coroutine; RefreshPositionToCamera checks it to skip
		/// repositioning before then.
		/// </summary>
		Camera _camera = null;

		public SceneryMedia SceneryMedia
		{
			get => _sceneryMedia;
			private set => _sceneryMedia = value;
		}
		public int SlotID { get; set; }
		public MediaSlot Slot { get; private set; }
		public EAspect CurrentAspect { get; private set; } = EAspect.Enveloppe;
		public EBackgroundColor CurrentBackgroundColor { get; private set; }
		public SpriteRenderer EditSpriteRenderer => _editSpriteRenderer;
		public Collider Collider => _collider;
		public Transform UIBottom => _bottom;
		public bool IsSelected { get; private set; } = false;

		public Coroutine Init(Camera camera, int slotId, MediaSlotLink source, MediaSlot slot, Color color)
		{
			return StartCoroutine(Init_coroutine(camera,slotId, source, slot, color));
		}

		private IEnumerator Init_coroutine(Camera camera, int slotId, MediaSlotLink source, MediaSlot slot, Color color)
		{
			// Removes the handlers from any previously bound slot so that re-running Init on
			// another slot does not leave the old slot driving this object.
			UnbindFromSlot();
			Slot = slot;
			Slot.Position.OnValueChanged += Position_OnValueChanged;
			Slot.Rotation.OnValueChanged += Rotation_OnValueChanged;
			Slot.Size.OnValueChanged += Size_OnValueChanged;

			SlotID = slotId;

			_editButton.AddListener(HandleOnSelect);

			_sceneryMedia.Displayer.DeactivateVideoPlayerRaycast = true;
			// The name, collider size and pose below are read only after this load completes.
			yield return _sceneryMedia.LoadAndInit(SlotID, source, Slot);
			name = _sceneryMedia.name + " Container";
			UpdateColliderSize(slot.Size.Value);

			// Detaching makes the media's localScale equal its world-relative scale while its pose
			// is copied; SetParent keeps the world pose, so reattaching leaves the media where it
			// was.
			Transform currentParent = _sceneryMedia.transform.parent;
			_sceneryMedia.transform.SetParent(null);
			transform.position = _sceneryMedia.transform.position;
			transform.rotation = _sceneryMedia.transform.rotation;
			transform.localScale = _sceneryMedia.transform.localScale;
			_sceneryMedia.transform.SetParent(currentParent);

			_activeOnSelect.color = color;
			// Every ghost starts unselected, at highlight alpha 0.4, with its edit sprite matching
			// the media's empty state.
			HandleOnDeselect();

			_camera = camera;
			// This is the first placement; slot events before this point did nothing.
			RefreshPositionToCamera();
			RefreshEditSprite();
		}

		private void OnDestroy()
		{
			Dispose();
			// Unsubscribing stops the slot from calling handlers on a destroyed component.
			UnbindFromSlot();
		}

		private void UnbindFromSlot()
		{
			if (Slot != null)
			{
				Slot.Position.OnValueChanged -= Position_OnValueChanged;
				Slot.Rotation.OnValueChanged -= Rotation_OnValueChanged;
				Slot.Size.OnValueChanged -= Size_OnValueChanged;
			}
		}

		private void Position_OnValueChanged(IObservableValue<Vector3> sender, Vector3 oldValue, Vector3 newValue)
		{
			RefreshPositionToCamera();
		}

		private void Rotation_OnValueChanged(IObservableValue<Vector3> sender, Vector3 oldValue, Vector3 newValue)
		{
			RefreshPositionToCamera();
		}

		private void Size_OnValueChanged(IObservableValue<Vector2> sender, Vector2 oldValue, Vector2 newValue)
		{
			RefreshPositionToCamera();
		}

		/// <summary>
		/// Refresh reparents the edit sprite to this object's parent, so it would not be destroyed
		/// along with this object; this destroys it explicitly.
		/// </summary>
		public void Dispose()
		{
			if (_editSpriteRenderer)
			{
				Destroy(_editSpriteRenderer.gameObject);
			}
		}

		/// <summary>
		/// Does nothing until Init has set the camera.
		/// </summary>
		private void RefreshPositionToCamera()
		{
			if (_camera == null)
				return;
			RefreshPosition(_camera.GetTransform());
		}

		/// <summary>
		/// Refresh the name, the position of the obj itself AND the position of the EditSpriteRenderer
		/// </summary>
		public void RefreshPosition(Transform target)
		{
			// Rotation is stored as Euler angles. The collider is not resized here, only in
			// SetSize and Init.
			transform.position = Slot.Position.Value;
			transform.eulerAngles = Slot.Rotation.Value;
			SceneryMedia.SetSize(Slot.Size.Value);
			Refresh(target);
		}

		/// <summary>
		/// Refresh the position of the EditSpriteRenderer
		/// </summary>
		private void Refresh(Transform target)
		{
			// The sprite is placed a distance proportional to the target's distance, toward the
			// target. Example: a camera 10 units away gives size 0.4, so the sprite sits 0.4 units
			// toward the camera, faces along the offset, and is scaled 0.28 on x and y and -0.28
			// on z.
			Transform spriteTransform = _editSpriteRenderer.transform;
			Vector3 deltaPosition = target.position - transform.position;

			float delta = deltaPosition.magnitude;
			float size = delta * 0.04f;

			// Reparenting to this object's parent keeps this object's own scale and rotation out
			// of the sprite's local scale.
			spriteTransform.SetParent(transform.parent);
			spriteTransform.position = transform.position + deltaPosition.normalized * size;
			spriteTransform.rotation = Quaternion.LookRotation(deltaPosition);
			size *= 0.7f;
			spriteTransform.localScale = new Vector3(size, size, -size);
		}

		public void HandleOnSelect()
		{
			SetSelectedState(true);
		}
		public void HandleOnDeselect()
		{
			SetSelectedState(false);
		}
		private void SetSelectedState(bool value)
		{
			IsSelected = value;
			SetSelectedVisibility(IsSelected);
			RefreshEditSprite();
		}

		public void RefreshEditSprite()
		{
			// An empty media shows the add sprite; a loaded one shows the edit sprite.
			_editSpriteRenderer.sprite = _sceneryMedia.IsEmpty ? _addSprite : _editSprite;
		}


		public Coroutine SetMediaRef(MediaElement e)
		{
			// This only loads the media; it does not refresh the edit sprite or the collider.
			return _sceneryMedia.Load(e);
		}

		public void SetSize(Vector2 newSize)
		{
			SceneryMedia.SetSize(newSize);
			UpdateColliderSize(newSize);
		}

		private void UpdateColliderSize(Vector2 newSize)
		{
			if(_collider != null)
				_collider.transform.localScale = new Vector3(newSize.x / 10f, 1, newSize.y / 10f);
		}

		public void SetAspect(EAspect aspect)
		{
			CurrentAspect = aspect;
			_sceneryMedia.SetAspect(CurrentAspect);
		}
		public void SetBackgroundColor(EBackgroundColor backgroundColor)
		{
			CurrentBackgroundColor = backgroundColor;
			_sceneryMedia.SetBackgroundColor(CurrentBackgroundColor);
		}

		public void Show()
		{
			// Restores the highlight alpha that Hide set to 0, using the current selection state.
			SetSelectedVisibility(IsSelected);
			_editSpriteRenderer.gameObject.SetActive(true);
			_sceneryMedia.gameObject.SetActive(true);
		}

		public void Hide()
		{
			_activeOnSelect.color = _activeOnSelect.color.SetAlpha(0);
			_editSpriteRenderer.gameObject.SetActive(false);
			// A hidden ghost still shows its media if it has content; an empty media is
			// deactivated.
			_sceneryMedia.gameObject.SetActive(!_sceneryMedia.IsEmpty);
		}

		private void SetSelectedVisibility(bool selected)
		{
			// Selected shows full alpha; unselected stays faintly visible at 0.4.
			_activeOnSelect.color = _activeOnSelect.color.SetAlpha(selected ? 1f : 0.4f);
		}

		public void SetConfigMode(bool configMode)
		{
			// Config mode swaps the edit sprite for the config display; the two are never active
			// together through this call.
			EditSpriteRenderer.gameObject.SetActive(!configMode);
			_configDisplay.SetActive(configMode);
		}
	}
}
