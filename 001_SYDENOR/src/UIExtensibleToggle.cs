/*
 * Animates a toggle between a narrow closed state and a wide opened state. Its layout width, the
 * icon's bottom offset and the label's opacity all follow one 0–1 interpolation value. Toggle
 * changes only set the target; Update eases toward it with SmoothDamp and snaps to the exact end
 * values once close. Awake needs a LayoutElement on this object and the icon and text assigned,
 * and it starts already at the target.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIExtensibleToggle : MonoBehaviour
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private float _closedSize = 32;
        [SerializeField] private float _openedSize = 64;
        [SerializeField] private float _openedIconPadding = 8;
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _text;

        private LayoutElement _layoutElement;
        private RectTransform _iconRect;
        private CanvasGroup _textCanvasGroup;

        private float Width
        {
            set => _layoutElement.preferredWidth = value;
        }

        private float IconPadding
        {
            // Only the bottom offset changes; the left offset is kept.
            set => _iconRect.offsetMin = new Vector2(_iconRect.offsetMin.x, value);
        }

        private float TextOpacity
        {
            set => _textCanvasGroup.alpha = value;
        }

        private float _interp;
        private float _interpTarget;
        private float _currentVelocity;

        private void Awake()
        {
            _layoutElement = GetComponent<LayoutElement>();
            _iconRect = _icon.rectTransform;
            _textCanvasGroup = _text.GetOrAddComponent<CanvasGroup>();

            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }

            _toggle.AddListener(UpdateInterpTarget);

            UpdateInterpTarget();
            SetAtTarget();
        }

        private void SetValue(bool active)
        {
            _toggle.isOn = active;
            SetAtTarget();
        }

        private void UpdateInterpTarget()
        {
            _interpTarget = _toggle.isOn ? 1 : 0;
        }

        public void SetAtTarget()
        {
            _interp = _interpTarget;

            var opened = _toggle.isOn;
            Width = opened ? _openedSize : _closedSize;
            IconPadding = opened ? _openedIconPadding : 0;
            TextOpacity = opened ? 1f : 0f;
        }

        private void Update()
        {
            if (!IsNearTarget())
            {
                InterpState();
            }
        }

        private void InterpState()
        {
            // 0.08 is the smoothing time in seconds; the velocity carries over between updates.
            _interp = Mathf.SmoothDamp(_interp, _interpTarget, ref _currentVelocity, 0.08f);

            if (IsNearTarget())
            {
                SetAtTarget();
            }
            else
            {
                // Halfway, with the defaults, this gives width 48, icon padding 4 and text opacity
                // 0.5.
                Width = Mathf.Lerp(_closedSize, _openedSize, _interp);
                IconPadding = Mathf.Lerp(0, _openedIconPadding, _interp);
                TextOpacity = Mathf.Lerp(0f, 1f, _interp);
            }
        }

        private bool IsNearTarget()
        {
            // A gap under 0.001 counts as arrived, which stops Update from easing any further.
            return Mathf.Abs(_interp - _interpTarget) < 0.001f;
        }
    }
}
