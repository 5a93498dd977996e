/*
 * Lets the user rotate a UI element by dragging handle controls, and keeps the final angle in a
 * bindable FloatData. Drag start records the direction from the item to the handle and the current
 * rotation. Each drag step rotates by the angle between that direction and the handle's present
 * one, snaps it, and reverts if CheckPosition rejects it. Drag end stores the result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
	public class UITurnableItem : UIEditableItem
	{
		private const float SNAP_SENSIBILITY = 5f;

		[SerializeField]
		private float _snapValue = 45f;

		[SerializeField]
		private List<UIDraggableItem> _items = new List<UIDraggableItem>();

		/// <summary>
		/// Handle positions recorded on Awake and restored after each step; a handle listed twice
		/// is subscribed only once.
		/// </summary>
		private Dictionary<UIDraggableItem, Vector2> _positions = new Dictionary<UIDraggableItem, Vector2>();

		private FloatData _rotationData;

		private Vector3 _originAngle;
		private Quaternion _originRotation;

		public event DragEvent OnBeginDragEvent = new DragEvent(a => { });
		public event DragEvent OnDragEvent = new DragEvent(a => { });
		public event DragEvent OnEndDragEvent = new DragEvent(a => { });

		public delegate void DragEvent(UITurnableItem source);

		protected override void OnAwake()
		{
			_rotationData = new FloatData();
			_rotationData.OnValueChanged += Source_OnValueChanged;

			foreach (UIDraggableItem item in _items)
			{
				if (!_positions.ContainsKey(item))
				{
					item.OnBeginDragEvent += OnRotationBeginDragEvent;
					item.OnDragEvent += OnRotationDragEvent;
					item.OnEndDragEvent += OnRotationEndDragEvent;

					_positions.Add(item, ((RectTransform)item.transform).anchoredPosition);
				}
			}
		}

		private void SetOriginValues(UIDraggableItem sender)
		{
			_originAngle = (sender.transform.position - transform.position).normalized;
			_originRotation = transform.rotation;
		}

		private void OnRotationBeginDragEvent(UIDraggableItem sender, Vector2 relative)
		{
			SetOriginValues(sender);
			OnBeginDragEvent(this);
		}

		private void OnRotationDragEvent(UIDraggableItem sender, Vector2 relative)
		{
			RectTransform r = (RectTransform)sender.transform;

			// Measured from the start direction and applied on top of the rotation at drag start,
			// so it is not accumulated frame by frame.
			Quaternion angle = Quaternion.FromToRotation(_originAngle, (r.position - transform.position).normalized);

			angle = SnapValue(angle);

			//Save current rotation
			Quaternion oldRot = transform.rotation;
			transform.rotation = angle * _originRotation;

			//Check it
			if (!CheckPosition(out _))
			{
				//Reset current object on position
				transform.rotation = oldRot;
			}
			r.anchoredPosition = _positions[sender];
			OnDragEvent(this);
		}

		private void OnRotationEndDragEvent(UIDraggableItem sender, Vector2 relative)
		{
			_originRotation = transform.rotation;
			// Setting the value fires Source_OnValueChanged, which reapplies the rotation through
			// SetRotation.
			_rotationData.Value = GetRotation();
			OnEndDragEvent(this);
		}

		private Quaternion SnapValue(Quaternion angle)
		{
			// Holding Alt or Shift, or a zero step, turns snapping off.
			if (!ShortcutManager.AltPressed && !ShortcutManager.ShiftPressed && _snapValue != 0f)
			{
				// First each axis of the drag rotation snaps to a multiple of 180 when near one.
				// Then the total with the starting rotation snaps to multiples of _snapValue, and
				// the start is taken out again. Example: start 0, total 43 and step 45 give
				// RoundToInt(43 / 45) * 45 = 45, when Snap accepts it.
				Vector3 vAngle = angle.eulerAngles;

				//Snap by axis
				float angle45 = 45f * 4f;
				if (Snap(vAngle.x, angle45))
				{
					vAngle.x = Mathf.RoundToInt(vAngle.x / angle45) * angle45;
				}

				if (Snap(vAngle.y, angle45))
				{
					vAngle.y = Mathf.RoundToInt(vAngle.y / angle45) * angle45;
				}

				if (Snap(vAngle.z, angle45))
				{
					vAngle.z = Mathf.RoundToInt(vAngle.z / angle45) * angle45;
				}

				vAngle += _originRotation.eulerAngles;
				if (Snap(vAngle.x, _snapValue))
				{
					vAngle.x = Mathf.RoundToInt(vAngle.x / _snapValue) * _snapValue;
				}

				if (Snap(vAngle.y, _snapValue))
				{
					vAngle.y = Mathf.RoundToInt(vAngle.y / _snapValue) * _snapValue;
				}

				if (Snap(vAngle.z, _snapValue))
				{
					vAngle.z = Mathf.RoundToInt(vAngle.z / _snapValue) * _snapValue;
				}

				vAngle -= _originRotation.eulerAngles;
				angle = Quaternion.Euler(vAngle);
			}

			return angle;
		}

		public ValueDataBind<float> ValueDataBind(FloatData RotationSource, EBindType type = EBindType.TwoWay)
		{
			ValueDataBind<float> bind = new ValueDataBind<float>(RotationSource, _rotationData, type);
			AddBind(bind);

			return bind;
		}

		private void Source_OnValueChanged(IObservableValue<float> sender, float oldValue, float newValue)
		{
			//Edit new UI position
			_rectTransform.eulerAngles = SetRotation(newValue);
		}

		private bool Snap(float value, float snapValue)
		{
			float modulo = Utils.ModCentered(value, snapValue);
			// Accepts when the ModCentered result is within SNAP_SENSIBILITY, 5 either way.
			return Mathf.Abs(modulo) <= SNAP_SENSIBILITY;
		}

		public void SetInteractable(bool interactable)
		{
			foreach (var item in _items)
			{
				// Shows or hides every handle object.
				item.gameObject.SetActive(interactable);
			}
		}
	}
}
