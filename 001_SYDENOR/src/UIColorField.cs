/*
 * Edits a color through separate 0–255 integer fields for red, green, blue and alpha, plus one
 * hexadecimal field, and keeps them all in step. Every write to the private color re-renders all
 * the fields. The end-of-edit handlers parse what was typed, rebuild the color and raise
 * OnValueChanged with its hex string. ValueDataBind sets whether alpha is used and attaches an
 * ObservableColorField to this object, which links the hex Value to a data source. The fields only
 * react to user edits once Start has installed their listeners and input rules.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SYDENOR
{
    public class UIColorField : MonoBehaviour
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private TMP_InputField _rField;
        [SerializeField] private TMP_InputField _gField;
        [SerializeField] private TMP_InputField _bField;
        [SerializeField] private TMP_InputField _aField;
        [SerializeField] private GameObject _aFieldContainer;
        [SerializeField] private TMP_InputField _hexaField;
        /// <summary>
        /// Current color; change it only through ColorValue so that the input fields stay in sync.
        /// </summary>
        private Color _color;
        /// <summary>
        /// Set by ValueDataBind; decides whether the hex field shows and accepts 8 digits (with
        /// alpha) or 6.
        /// </summary>
        private bool _useAlpha;
        private const string COLOR_FORMAT = "000";

        /// <summary>
        /// Setting Value re-renders every field but does not raise OnValueChanged; only user edits
        /// raise it.
        /// </summary>
        public string Value
        {
            get => ColorValue.ToHexa();
            set => ColorValue = value.HexaToColor();
        }

        private Color ColorValue
        {
            get => _color;
            set
            {
                _color = value;
                SetRGBAFieldValue(_rField, value.r);
                SetRGBAFieldValue(_gField, value.g);
                SetRGBAFieldValue(_bField, value.b);
                SetRGBAFieldValue(_aField, value.a);
                SetHexaFieldValue(_hexaField, value);
            }
        }

        public OnChangeEvent OnValueChanged { get; } = new OnChangeEvent();

        public bool interactable
        {
            set
            {
                if (_rField) _rField.interactable = value;
                if (_gField) _gField.interactable = value;
                if (_bField) _bField.interactable = value;
                if (_aField) _aField.interactable = value;
                if (_hexaField) _hexaField.interactable = value;
            }
        }

        void Start()
        {
            if (_rField)
            {
                _rField.contentType = TMP_InputField.ContentType.IntegerNumber;
                _rField.onEndEdit.AddListener(HandleOnRGBAEndEdit);
            }

            if (_gField)
            {
                _gField.contentType = TMP_InputField.ContentType.IntegerNumber;
                _gField.onEndEdit.AddListener(HandleOnRGBAEndEdit);
            }

            if (_bField)
            {
                _bField.contentType = TMP_InputField.ContentType.IntegerNumber;
                _bField.onEndEdit.AddListener(HandleOnRGBAEndEdit);
            }

            if (_aField)
            {
                _aField.contentType = TMP_InputField.ContentType.IntegerNumber;
                _aField.onEndEdit.AddListener(HandleOnRGBAEndEdit);
            }

            if (_hexaField)
            {
                _hexaField.onValidateInput = OnValidateInputHexa;
                _hexaField.onEndEdit.AddListener(HandleOnHexaEndEdit);
            }
        }

        public void DisplayAlphaField(bool show)
        {
            if (!_aField || !_aFieldContainer) return;
            _aFieldContainer.SetActive(show);
        }

        private void SetRGBAFieldValue(TMP_InputField field, float value)
        {
            if (!field) return;
            // The limit is lifted while the text is assigned so the value is not cut, then set
            // back to three digits for typing.
            field.characterLimit = 100;
            field.text = (value * 255).ToString(COLOR_FORMAT);
            field.characterLimit = 3;
        }

        private void SetHexaFieldValue(TMP_InputField field, Color value)
        {
            if (!field) return;
            _hexaField.characterLimit = 100;
            // The first character of ToHexa's string is dropped here, and HandleOnHexaEndEdit puts
            // a '#' back in front before parsing; without alpha only the six RGB digits are kept.
            if ((_useAlpha))
            {
                _hexaField.text = value.ToHexa().Substring(1).ToUpper();
            }
            else
            {
                _hexaField.text = value.ToHexa().Substring(1, 6).ToUpper();
            }

            _hexaField.characterLimit = _useAlpha ? 8 : 6;
        }

        private char OnValidateInputHexa(string text, int charIndex, char addedChar)
        {
            // Uppercasing first lets lowercase a–f through as A–F; returning '\0' makes the input
            // field reject the character.
            addedChar = addedChar.ToString().ToUpper()[0];
            if ((('0' <= addedChar && addedChar <= '9') || ('A' <= addedChar && addedChar <= 'F')))
            {
                return addedChar;
            }
            else
            {
                return '\0';
            }
        }

        /// <summary>
        /// Runs when any component field finishes editing, whichever one it was. R, G and B are
        /// reparsed, clamped to 0–255 and rewritten, so '300' becomes '255'. Empty or unparsable
        /// text falls back to the current component, so 1.0 gives 255. The rebuilt color then
        /// re-renders every field before the change is announced.
        /// </summary>
        private void HandleOnRGBAEndEdit(string s)
        {
            if (_rField)
            {
                _rField.text = Mathf.Clamp(ParseComponent(_rField.text, ColorValue.r), 0, 255).ToString(COLOR_FORMAT);
            }

            if (_gField)
            {
                _gField.text = Mathf.Clamp(ParseComponent(_gField.text, ColorValue.g), 0, 255).ToString(COLOR_FORMAT);
            }

            if (_bField)
            {
                _bField.text = Mathf.Clamp(ParseComponent(_bField.text, ColorValue.b), 0, 255).ToString(COLOR_FORMAT);
            }

            // A missing field keeps the current component; alpha is only read from its field when
            // alpha is in use.
            ColorValue = new Color(_rField ? int.Parse(_rField.text) / 255.0f : ColorValue.r,
                _gField ? int.Parse(_gField.text) / 255.0f : ColorValue.g,
                _bField ? int.Parse(_bField.text) / 255.0f : ColorValue.b,
                _useAlpha ? (_aField ? ParseComponent(_aField.text, ColorValue.a) / 255.0f : ColorValue.a) : 255);
            OnValueChanged.Invoke(Value);
        }

        private static int ParseComponent(string text, float current)
        {
            return int.TryParse(text, out var parsed) ? parsed : Mathf.RoundToInt(current * 255);
        }

        private void HandleOnHexaEndEdit(string s)
        {
            // Any other length, such as a partly typed value, leaves the color unchanged and
            // raises no event.
            if (_hexaField.text.Length == 6 || _hexaField.text.Length == 8)
            {
                ColorValue = ("#" + _hexaField.text).HexaToColor();
                OnValueChanged.Invoke(Value);
            }
        }

        /// <summary>
        /// Each call sets the alpha mode, shows or hides the alpha field, and adds a new
        /// ObservableColorField component to this object that the returned bind connects to source.
        /// </summary>
        public ValueDataBind<string> ValueDataBind(StringData source, bool useAlpha,
            EBindType type = EBindType.TwoWay)
        {
            _useAlpha = useAlpha;
            DisplayAlphaField(_useAlpha);

            var obs = gameObject.AddComponent<ObservableColorField>();

            var bind = new ValueDataBind<string>(source, obs, type);
            obs.AddBind(bind);
            return bind;
        }
    }
}
