/*
 * Steps through an enum's names with previous and next buttons and exposes the selected value as
 * an IntData. Init<T> must run before any click, since it fills the name list and the name/value
 * converters. A click moves the index and writes the matching value to Value. Value's change
 * handler then shows the localized name and re-syncs the index, so values set from outside through
 * a bind update the display too.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIEnumChooser : BoundBehaviour
    {
        [SerializeField] private Button _buttonPrevious;
        [SerializeField] private Button _buttonNext;
        [SerializeField] private Button _currentValueButton;
        [SerializeField] private TMP_Text _currentValueLabel;
        [SerializeField] private bool _loop = true;

        private List<string> _names;
        private int _currentIndex;
        private Func<string, int> _valueGetter;
        private Func<int, string> _nameGetter;

        public IntData Value { get; private set; }

        private void Awake()
        {
            Value = new IntData();
            Value.OnValueChanged += Value_OnValueChanged;

            _currentIndex = 0;

            _buttonPrevious.AddListener(OnClickPrevious);
            _buttonNext.AddListener(OnClickNext);
            if (_currentValueButton != null)
            {
                _currentValueButton.AddListener(OnClickNext);
            }
        }

        public void Init<T>() where T : struct, IConvertible
        {
            var enumType = typeof(T);
            // The constraint alone admits non-enum structs, so the type is checked here.
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("Generic parameter T must be an enum");
            }

            _names = new List<string>(Enum.GetNames(enumType));
            _valueGetter = n => (int) Enum.Parse(enumType, n);
            _nameGetter = v => Enum.GetName(enumType, v);
        }
        
        private void OnClickPrevious()
        {
            
            // At an edge with _loop off the index stays put, yet the value is still written again.
            if (_currentIndex > 0)
            {
                _currentIndex--;
            }
            else if (_loop)
            {
                _currentIndex = _names.Count-1;
            }
            
            OnIndexChanged();
        }

        private void OnClickNext()
        {
            if (_currentIndex < _names.Count-1)
            {
                _currentIndex++;
            }
            else if (_loop)
            {
                _currentIndex = 0;
            }
            
            OnIndexChanged();
        }

        private void OnIndexChanged()
        {
            Value.Value = _valueGetter(_names[_currentIndex]);
            
            // With _loop on, both buttons stay enabled; otherwise, at the last of three names for
            // example, next is disabled.
            _buttonPrevious.interactable = _loop || _currentIndex > 0;
            _buttonNext.interactable = _loop || _currentIndex < _names.Count-1;
        }

        public void Bind(IObservableValue<int> source)
        {
            AddBind(new ValueBind<int>(source, Value));
        }
        public void ValueDataBind(IntData source)
        {
            AddBind(new ValueDataBind<int>(source, Value));
        }

        private void Value_OnValueChanged(IObservableValue<int> sender, int oldValue, int newValue)
        {
            var name = _nameGetter(newValue);
            // Integers that name no enum member are ignored, and the label and index stay
            // unchanged.
            if (name == null)
            {
                return;
            }
            _currentValueLabel.GetComponent<Localization.UILocalizer>().Set(name, "APP");
            _currentIndex = _names.IndexOf(name);
            
            OnIndexChanged();
        }
    }
}
