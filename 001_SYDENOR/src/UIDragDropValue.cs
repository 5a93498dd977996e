/*
 * Lets the user change the numbers in one or two input fields by dragging the mouse after pressing
 * on this object. The left button starts a drag. Each frame, the horizontal and vertical mouse
 * movement is scaled and added to the fields of the enabled axes. On release, each field's
 * onEndEdit is raised so its listeners receive the final value.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    public class UIDragDropValue : MonoBehaviour, IPointerDownHandler
    {
        [Flags]
        public enum EAxis
        {
            None = 0,
            /// <summary>
            /// X is 2 and Y is 4, so Default is 6 and None is the empty set.
            /// </summary>
            X = 1 << 1,
            Y = 1 << 2,
            Default = X | Y,
        }

        public enum EMode
        {
            Smooth = 0,
            Fix = 1
        }

        [SerializeField] private EAxis _axis = EAxis.Default;
        [SerializeField] private EMode _mode = EMode.Fix;
        [SerializeField] private TMP_InputField _targetXValue;
        [SerializeField] private TMP_InputField _targetYValue;
        [SerializeField] private Vector2 _sensibility = new Vector2(1f, 1f);

        private Vector2 _mouseStartPos;
        private bool _mouseOn;
        private bool _dragging;

        public void Init(EAxis axis, EMode mode, TMP_InputField x, TMP_InputField y)
        {
            _axis = axis;
            _mode = mode;
            _targetXValue = x;
            _targetYValue = y;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _dragging = true;
            }

            // The start position is stored for any button, but only the left one starts dragging.
            _mouseStartPos = Input.mousePosition;
        }


        public void SetSensibility(float X, float Y)
        {
            _sensibility = new Vector2(X, Y);
        }

        void Update()
        {
            if (!_dragging)
                return;

            var xDrag = (_axis & EAxis.X) != EAxis.None;
            var yDrag = (_axis & EAxis.Y) != EAxis.None;

            // Release is checked before movement, so the release frame adds nothing.
            if (!Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
            {
                _dragging = false;
                if (xDrag)
                    _targetXValue.onEndEdit.Invoke(_targetXValue.text);
                if (yDrag)
                    _targetYValue.onEndEdit.Invoke(_targetYValue.text);
            }

            if (_dragging)
            {
                if (xDrag)
                {
                    float xDelta = Input.mousePosition.x - _mouseStartPos.x;
                    // Smooth keeps the press point, so the whole offset from it is added again
                    // every frame: 200 px away adds 0.01 per frame at sensibility 1. Fix adds only
                    // this frame's movement, so 3 px gives +3.
                    if (_mode == EMode.Smooth)
                    {
                        xDelta *= 0.00005f;
                    }

                    xDelta *= _sensibility.x;
                    // float.Parse needs the field text to be numeric; the sum is rounded to four
                    // decimals through MathUtils.RoundDecimal.
                    _targetXValue.text = MathUtils.RoundDecimal(float.Parse(_targetXValue.text) + xDelta, 4).ToString();
                }

                if (yDrag)
                {
                    float yDelta = Input.mousePosition.y - _mouseStartPos.y;
                    if (_mode == EMode.Smooth)
                    {
                        yDelta *= 0.00005f;
                    }

                    yDelta *= _sensibility.y;
                    _targetYValue.text = MathUtils.RoundDecimal(float.Parse(_targetYValue.text) + yDelta, 4).ToString();
                }

                if (_mode == EMode.Fix)
                    _mouseStartPos = Input.mousePosition;
            }
        }
    }
}
