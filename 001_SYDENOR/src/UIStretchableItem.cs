/*
 * Lets the user resize a UI element by dragging handle controls, and keeps the result in four
 * bindable FloatData values. At drag start the pivot moves to the handle's scaling pivot and the
 * original size, ratio and pointer position are stored. Each drag step derives a size from the
 * pointer movement, applies minimum size, snapping and aspect ratio, and reverts the step if
 * CheckPosition rejects it. At drag end the pivot is restored and the relative position and size
 * are written.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
	public class UIStretchableItem : UIEditableItem
	{
		private const float SNAP_SENSIBILITY = 10f;

		[SerializeField]
		private Vector2 _minSize = new Vector2(0f, 0f);

		[SerializeField]
		private List<UISizeController> _items = new List<UISizeController>();

		/// <summary>
		/// Each handle's anchored position recorded on Awake; it is written back after every drag
		/// step, so the handle keeps its place on the item.
		/// </summary>
		private Dictionary<UISizeController, Vector2> _anchoredPositions = new Dictionary<UISizeController, Vector2>();

		private UndoRedo.CommandCollector _collector;

		private FloatData _xPos;
		private FloatData _yPos;
		private FloatData _xScale;
		private FloatData _yScale;

		private Vector2 _originPivot;
		private Vector2 _originSize;
		private float _originRatio;
		private Vector2 _originControlPos;

		public Vector2 MinSize { get => _minSize; set => _minSize = value; }
		public bool KeepRatio { get; set; }

		public event DragEvent OnBeginDragEvent = new DragEvent(a => { });
		public event DragEvent OnDragEvent = new DragEvent(a => { });
		public event DragEvent OnEndDragEvent = new DragEvent(a => { });

		public delegate void DragEvent(UIStretchableItem source);

		[SerializeField]
		private bool _snap = false;

		protected override void OnAwake()
		{
			_xPos = new FloatData();
			_yPos = new FloatData();
			_xScale = new FloatData();
			_yScale = new FloatData();

			_xScale.OnValueChanged += Source_OnValueChanged;
			_yScale.OnValueChanged += Source_OnValueChanged;

			foreach (UISizeController item in _items)
			{
				item.DragModeParent = transform.parent;
				item.OnBeginDragEvent += (s, r) => OnSizeBeginDragEvent(s as UISizeController);
				item.OnDragEvent += (s, r) => OnSizeDragEvent(s as UISizeController);
				item.OnEndDragEvent += (s, r) => OnSizeEndDragEvent(s as UISizeController);

				if (!_anchoredPositions.ContainsKey(item))
				{
					_anchoredPositions.Add(item, ((RectTransform)item.transform).anchoredPosition);
				}
			}
		}

		private void SetOriginValues(UISizeController sender)
		{
			_originPivot = _rectTransform.pivot;
			_rectTransform.SetPivot(sender.ScalingPivot);
			_originSize = _rectTransform.sizeDelta;
			_originRatio = _originSize.x / _originSize.y;
			_originControlPos = GetControlPos();
		}

		private void OnSizeBeginDragEvent(UISizeController sender)
		{
			SetOriginValues(sender);
			OnBeginDragEvent(this);
		}

		private void OnSizeDragEvent(UISizeController sender)
		{
			//Compute delta
			Vector2 controlPos = GetControlPos();
			Vector2 delta = controlPos - _originControlPos;
			// EditFactor chooses which axes a handle changes and with what sign; a factor of (1,
			// 0) changes only the width.
			delta = new Vector2(delta.x * sender.EditFactor.x, delta.y * sender.EditFactor.y);

			//Uniform scale when shift is pressed
			Vector2 sizeFactor = new Vector2(
				Mathf.Max(_originSize.x + delta.x, _minSize.x / transform.lossyScale.x),
				Mathf.Max(_originSize.y + delta.y, _minSize.y / transform.lossyScale.y));
			// The minimum is divided by lossyScale, so it holds in scaled units: a minimum of 50
			// at scale 2 allows 25 local units. Snapping runs after this clamp.
			sizeFactor = SnapSize(sender, sizeFactor);

			// Shift inverts KeepRatio. With both axes free, the axis that grew more by proportion
			// leads: 200x100 dragged to 300x120 gives 1.5 against 1.2, so height becomes 300 / 2 =
			// 150.
			if (KeepRatio != ShortcutManager.ShiftPressed)
			{
				if (sender.EditFactor.x != 0f && sender.EditFactor.y != 0f)
				{
					if (sizeFactor.x / _originSize.x >= sizeFactor.y / _originSize.y)
					{
						sizeFactor.y = sizeFactor.x / _originRatio;
					}
					else
					{
						sizeFactor.x = sizeFactor.y * _originRatio;
					}
				}
				else if (sender.EditFactor.x != 0f)
				{
					sizeFactor.y = sizeFactor.x / _originRatio;
				}
				else if (sender.EditFactor.y != 0f)
				{
					sizeFactor.x = sizeFactor.y * _originRatio;
				}
			}

			//Save the new value
			Vector2 currentSize = _rectTransform.sizeDelta;
			// Applied before CheckPosition so that the check sees the new size.
			_rectTransform.sizeDelta = sizeFactor;

			//Check it
			if (!CheckPosition(out _))
			{
				//Not valid, restore
				_rectTransform.sizeDelta = currentSize;
			}
			sender.GetComponent<RectTransform>().anchoredPosition = _anchoredPositions[sender];
			OnDragEvent(this);
		}

		private void OnSizeEndDragEvent(UISizeController sender)
		{
			// The pivot is restored before measuring, so the stored relative position matches the
			// pivot the item had before the drag.
			_rectTransform.SetPivot(_originPivot);
			Vector2 relative = GetRelativePosition();
			Vector2 size = GetRelativeSize();

			// Values are captured now. Writing each scale fires Source_OnValueChanged, which reads
			// both scales, so the last write applies the final width and height.
			Action execute = () =>
			{
				_xPos.Value = relative.x;
				_yPos.Value = relative.y;
				_xScale.Value = size.x;
				_yScale.Value = size.y;
			};

			if (_collector != null)
			{
				_collector.RecordCommand(execute);
			}
			else
			{
				execute();
			}

			OnEndDragEvent(this);
		}

		protected Vector2 SnapSize(UISizeController sender, Vector2 size)
		{
			if (!_snap || ShortcutManager.AltPressed) return size;

			Rect box;
			if (_mode == EDragMode.KeepInScreen)
			{
				box = new Rect(0f, 0f, Screen.width, Screen.height);
			}
			else
			{
				box = DragModeParent.GetComponent<RectTransform>().GetWorldRect();
			}

			//Compute bounds for the size modification
			Rect bounds = _rectTransform.GetBounds();

			// Predicts the bounds after resizing, with growth split around the pivot: at pivot x
			// 0.5, 40 more width moves the left edge 20 to the left.
			float deltaX = size.x - _rectTransform.sizeDelta.x;
			bounds.x -= deltaX * _rectTransform.pivot.x;
			bounds.width += deltaX;

			float deltaY = size.y - _rectTransform.sizeDelta.y;
			bounds.y -= deltaY * _rectTransform.pivot.y;
			bounds.height += deltaY;

			// Each bound edge, start or end, is compared with the box's start, middle and end. The
			// inner loop stops at the first match, so both edges may still adjust the size.
			float[] xFactors = new float[] { 0f, 1f };
			float[] yFactors = new float[] { 0f, 0.5f, 1f };

			//Check X
			foreach (float borderFactorBound in xFactors)
			{
				foreach (float borderFactorBox in yFactors)
				{
					deltaX = bounds.x + bounds.width * borderFactorBound - box.x - box.width * borderFactorBox;

					if (Mathf.Abs(deltaX) <= SNAP_SENSIBILITY)
					{
						// Example: an end edge at 395 against a box end at 400 gives deltaX -5, so
						// with EditFactor.x 1 the width grows by 5.
						size.x -= deltaX * sender.EditFactor.x;
						break;
					}
				}
			}

			//Check Y
			foreach (float borderFactorBound in xFactors)
			{
				foreach (float borderFactorBox in yFactors)
				{
					deltaY = bounds.y + bounds.height * borderFactorBound - box.y - box.height * borderFactorBox;

					if (Mathf.Abs(deltaY) <= SNAP_SENSIBILITY)
					{
						size.y -= deltaY * sender.EditFactor.y;
						break;
					}
				}
			}

			return size;
		}

		private Vector2 GetControlPos()
		{
			Vector3 pos = CanvasCoords.ControlPos;
			// Dividing by lossyScale and undoing the rotation expresses the pointer in the item's
			// own axes, even when the item is scaled or turned.
			Vector2 adaptedPos = new Vector2(pos.x / transform.lossyScale.x, pos.y / transform.lossyScale.y);
			adaptedPos = Quaternion.Inverse(transform.rotation) * adaptedPos;
			return adaptedPos;
		}

		public ValueDataBind<float>[] ValueDataBind(FloatData xPosSource, FloatData yPosSource, FloatData xSource, FloatData ySource, UndoRedo.CommandCollector collector, EBindType type = EBindType.TwoWay)
		{
			// Kept for OnSizeEndDragEvent; a null collector makes later drags write their values
			// directly.
			_collector = collector;

			ValueDataBind<float>[] binds = new ValueDataBind<float>[4]
			{
				new ValueDataBind<float>(xPosSource, _xPos, type),
				new ValueDataBind<float>(yPosSource, _yPos, type),
				new ValueDataBind<float>(xSource, _xScale, type),
				new ValueDataBind<float>(ySource, _yScale, type)
			};

			foreach (var bind in binds)
			{
				AddBind(bind);
			}

			return binds;
		}

		private void Source_OnValueChanged(IObservableValue<float> sender, float oldValue, float newValue)
		{
			_rectTransform.sizeDelta = SetRelativeSize(new Vector2(_xScale.Value, _yScale.Value));
		}
	}
}
