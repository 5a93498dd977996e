/*
 * Form field backed by one toggle; it is always valid, takes a bool default and answers with the
 * toggle state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIFormValue_Checkbox : UIFormValuePlayer
    {
        [SerializeField] private Toggle _toggle = null;

        public Toggle Toggle => _toggle;

        public override Selectable Selectable => _toggle;

        public override void OnInit(object defaultValue)
        {
            // A null or non-bool default leaves the prefab's toggle state unchanged.
            if (defaultValue != null && defaultValue is bool)
            {
                bool value = (bool)defaultValue;
                _toggle.isOn = value;
            }
        }

        public override bool IsValid()
        {
            return true;
        }

        public override object GetSingleValue()
        {
            return _toggle.isOn;
        }
    }
}
