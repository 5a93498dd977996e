/*
 * Form field over a toggle group; the group value is 0-based and the answer is 1-based, so the
 * third toggle gives 3.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIFormValue_Heads : UIFormValuePlayer
    {
        [SerializeField] private UIToggleGroup _toggleGroup = null;

        public override Selectable Selectable => _toggleGroup.Toggles.First();

        public override void OnInit(object defaultValue)
        {
            if (defaultValue != null && defaultValue is int)
            {
                int value = (int)defaultValue;
                // A default n is checked with Utils.IsBetween against 1 and the toggle count, and
                // then selects toggle n-1.
                if (Utils.IsBetween(value, 1, _toggleGroup.Count))
                {
                    _toggleGroup.Value = value - 1;
                }
            }

            _toggleGroup.OnValueChanged.AddListener(v => OnValueChanged());
        }

        private void OnValueChanged()
        {
            // After the first change the selection can no longer be cleared, so the field stays
            // valid.
            _toggleGroup.allowSwitchOff = false;
            UpdateValidateButton();
        }

        public override bool IsValid()
        {
            return _toggleGroup.AnyTogglesOn();
        }

        public override object GetSingleValue()
        {
            return _toggleGroup.Value + 1;
        }
    }
}
