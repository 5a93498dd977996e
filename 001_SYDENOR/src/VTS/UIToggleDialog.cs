/*
 * A dialog with one toggle. Its setters return the dialog so calls can be chained.
 */
using SYDENOR.Localization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace SYDENOR.VTS
{
    public class UIToggleDialog : UIDialog
    {
        [Header("Toggle")]
        [SerializeField] private Toggle _toggle;
        [SerializeField] private UILocalizer _toggleLabel;

        public UIToggleDialog SetActionOnToggle(UnityAction<bool> toggleAction, bool defaultValue = false)
        {
            // isOn is set before the listener is added, so the starting value is not reported to
            // toggleAction. Each call adds one more listener.
            _toggle.isOn = defaultValue;
            _toggle.AddListener(toggleAction);
            return this;
        }

        public UIToggleDialog SetToggleLocalizedLabel(string labelkey)
        {
            // The label key is looked up in the "APP" group.
            _toggleLabel.Set(labelkey, "APP");
            return this;
        }
    }
}
