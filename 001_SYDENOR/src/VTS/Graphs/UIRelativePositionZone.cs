/*
 * Places a UI element inside a target RectTransform from a rectangle whose values are fractions of
 * the target's size. UIRelativePosition parents itself to the target, anchors at the top left and
 * maps a rect to a size and local position. UIRelativePositionZone links that mapping to a
 * VideoClickZone: every frame it reads position, size and rotation from optional input fields,
 * falling back to the zone's stored values. It also shows or hides itself for a playback time and
 * tunes an optional drag component. Init must run before Update, because Update reads the zone and
 * target that Init sets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.Graphs
{
    public class UIRelativePosition : MonoBehaviour
    {
        [SerializeField]
        protected TMPro.TMP_Text _text;

        protected RectTransform _target;
        protected RectTransform _transform;

        public void Init(string message, RectTransform parent)
        {
            _target = parent;
            if (_text) _text.text = message;
            _transform = transform as RectTransform;
            // The element is parented first, and then its anchors and pivot are set.
            _target.AddChildNormalized(transform, true);
            _transform.anchorMin = new Vector2(0, 1);
            _transform.anchorMax = new Vector2(0, 1);
            _transform.pivot = new Vector2(0.5f, 0.5f);
        }

        /// <summary>
        /// An x or y from 0 to 1 slides the element between the two edges while keeping it inside.
        /// For example, a 1000×500 target and rect (0.5, -0.5, 0.2, 0.2) give a size of 200×100, X
        /// = 800×0.5+100 = 500 and Y = 400×(-0.5)-50 = -250.
        /// </summary>
        public void Apply(Rect rect)
        {
            var wrect = _target.GetRect();
            float finalW = rect.width * wrect.width;
            float finalH = rect.height * wrect.height;
            float finalX = (wrect.width - finalW) * rect.x + finalW / 2;
            float finalY = (wrect.height - finalH) * rect.y - finalH / 2;

            _transform.sizeDelta = new Vector2(finalW, finalH);
            _transform.localPosition = new Vector3(finalX, finalY, 0);
        }
    }

    public class UIRelativePositionZone : UIRelativePosition
    {
        [SerializeField]
        private TMPro.TMP_InputField _xField;

        [SerializeField]
        private TMPro.TMP_InputField _yField;

        [SerializeField]
        private TMPro.TMP_InputField _wField;

        [SerializeField]
        private TMPro.TMP_InputField _hField;

        [SerializeField]
        private TMPro.TMP_InputField _rotField;

        [SerializeField]
        private Image _image;
        private VideoClickZone _sourceData;
        private UIDragDropValue _dragDropValue;

        /// <summary>
        /// The fields are stored before the shorter Init runs, so the drag component is set up with
        /// these x and y fields rather than the serialized ones.
        /// </summary>
        public void Init(string message, RectTransform parent, VideoClickZone zone, TMPro.TMP_InputField x, TMPro.TMP_InputField y, TMPro.TMP_InputField w, TMPro.TMP_InputField h, TMPro.TMP_InputField r)
        {
            _xField = x;
            _yField = y;
            _wField = w;
            _hField = h;
            _rotField = r;
            _image = GetComponent<Image>();
            Init(message, parent, zone);
        }

        public void Init(string message, RectTransform parent, VideoClickZone zone)
        {
            Init(message, parent);
            _sourceData = zone;
            _dragDropValue = gameObject.GetComponent<UIDragDropValue>();

            // Drag support is optional; without the component, the zone only follows the values.
            if (_dragDropValue)
            {
                _dragDropValue.Init(UIDragDropValue.EAxis.Default, UIDragDropValue.EMode.Fix, _xField, _yField);
            }
        }

        /// <summary>
        /// Each frame reads the input fields when present, else the stored zone values; a field
        /// whose text is not a number falls back to the stored zone value.
        /// </summary>
        public void Update()
        {
            var x = _xField && float.TryParse(_xField.text, out var px) ? px : _sourceData.XPos.Value;
            var y = _yField && float.TryParse(_yField.text, out var py) ? py : _sourceData.YPos.Value;
            var width = _wField && float.TryParse(_wField.text, out var pw) ? pw : _sourceData.Width.Value;
            var height = _hField && float.TryParse(_hField.text, out var ph) ? ph : _sourceData.Height.Value;
            float rot = _rotField && float.TryParse(_rotField.text, out var pr) ? pr : _sourceData.Rotation.Value;

            // Y is negated, so a larger stored Y gives a lower local Y through Apply.
            Apply(new Rect(x, -y, width, height));
            transform.eulerAngles = new Vector3(0, 0, rot);

            if (_dragDropValue)
            {
                // Each sensitivity is the fraction change per pixel over the free span, which is
                // the target size minus the element size. For example, 1000-200 gives 1/800
                // horizontally. The vertical sensitivity is negative because Y is flipped.
                _dragDropValue.SetSensibility(1f / (_target.GetRect().width - _transform.sizeDelta.x), -1f / (_target.GetRect().height - _transform.sizeDelta.y));
            }
        }

        public void UpdateTime(float time)
        {
            // A time of zero or less shows the zone whatever its window.
            if (time <= 0)
            {
                SetDisplay(true);
                return;
            }
            var min = _sourceData.TimeMin.Value;
            var max = _sourceData.TimeMax.Value;
            // A bound of zero or less is left open. With TimeMin 2 and TimeMax 0, time 1.5 hides
            // the zone and time 3 shows it.
            var display = (min <= 0f || time >= min) && (max <= 0f || time <= max);
            SetDisplay(display);
        }

        public virtual void SetDisplay(bool active)
        {
            gameObject.SetActive(active);
        }

        /// <summary>
        /// The alpha of the given color is replaced by 0.5, so the zone is drawn half transparent.
        /// </summary>
        public void SetColor(Color c)
        {
            c.a = 0.5f;
            _image.color = c;
        }
    }
}
