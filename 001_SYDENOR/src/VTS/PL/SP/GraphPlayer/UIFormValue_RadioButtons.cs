/*
 * Form field with one radio button per choice inside a shared ToggleGroup, answering with the
 * 1-based number of the checked button or with one boolean per choice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIFormValue_RadioButtons : UIFormValuePlayer
    {
        [SerializeField] private Transform _togglesLayout = null;

        private List<Toggle> _toggles = new List<Toggle>();
        private ToggleGroup _toggleGroup;

        public override Selectable Selectable => _toggles.First();

        public override void OnInit(object defaultValue)
        {
            _toggleGroup = this.GetOrAddComponent<ToggleGroup>();
            // Switching off is allowed at first so the group can start with nothing checked, which
            // keeps the field invalid until the user picks an option.
            _toggleGroup.allowSwitchOff = true;

            foreach (FormValueChoice choice in Model.Choices)
            {
                Toggle toggle = Prefabs.Instantiate<Toggle>("UIFormChoice_RadioButton");
                _togglesLayout.AddChildNormalized(toggle.transform);

                toggle.GetComponentInChildren<TMP_Text>().VariableTextBind(choice.Name);

                _toggles.Add(toggle);
                toggle.AddListenerIfOn(OnToggleChecked);
                toggle.group = _toggleGroup;
            }

            // A default n checks button n-1 when that index exists.
            if (defaultValue != null && defaultValue is int)
            {
                int value = (int)defaultValue;
                int index = value - 1;
                if (_toggles.IsValidIndex(index))
                {
                    _toggles[index].isOn = true;
                }
            }
        }

        private void OnToggleChecked()
        {
            UpdateValidateButton();
            // From the first check on, the group keeps one button on.
            _toggleGroup.allowSwitchOff = false;
        }

        public override bool IsValid()
        {
            return _toggleGroup.AnyTogglesOn();
        }

        public override object GetSingleValue()
        {
            for (int i = 0; i < _toggles.Count; i++)
            {
                if (_toggles[i].isOn)
                {
                    // E.g. if the second button is checked this returns 2; if none is checked it
                    // returns 0.
                    return i + 1;
                }
            }
            return 0;
        }

        public override List<object> GetChoiceFlagsValues()
        {
            return _toggles.ConvertAll(t => (object)t.isOn);
        }
    }
}
