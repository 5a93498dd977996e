using UnityEngine;
using UnityEngine.Events;

namespace SYDENOR
{
    // Sync the color of the target（SYDENOR.UIColorPicker) into the bound UIColor value.
    // This bind assumes that the bound value is of type string and contains the value to send.
    // This bind assumes that the Target is of type SYDENOR.UIColorPicker.
    public class ObservableColorButton : ObservableBehaviour<string, UIColorPicker>
    {
        /// <summary>
        /// Reads the picker colour out as a hex string, and parses a written hex string back into
        /// the picker colour.
        /// </summary>
        public override string Value
        {
            get => Target.Value.ToHexa();
            set => Target.Value = StringExtensions.HexaToColor(value);
        }

        protected override void OnInit()
        {
            // Every picker change is pushed back to the bound source, so the string stays in step
            // with the colour.
            Target.OnValueChanged.AddListener(OnUpdateSource);
        }
    }
}
