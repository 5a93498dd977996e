/*
 * Exposes a UIColorField's hex string as an observable value and forwards the field's edits back
 * to the bound source.
 */
using UnityEngine;

namespace SYDENOR
{
    public class ObservableColorField : ObservableBehaviour<string, UIColorField>
    {
        public override string Value
        {
            get => Target.Value;
            set => Target.Value = value;
        }

        protected override void OnInit()
        {
            Target.OnValueChanged.AddListener(OnUpdateSource);
        }
    }
}
