/*
 * Binds a Toggle's isOn state as a bool, forwarding changes registered through Target.AddListener
 * to OnUpdateSource.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
    public class ObservableToggle : ObservableBehaviour<bool, Toggle>
    {
        public override bool Value 
        {
            get => Target.isOn;
            set => Target.isOn = value;
        }

        protected override void OnInit()
        {
            Target.AddListener(OnUpdateSource);
        }
    }
}
