/*
 * Reads and writes a UIToggleGroup's selection through CurrentState.Value as an int, without
 * registering a change listener.
 */
using UnityEngine;

namespace SYDENOR
{
    public class ObservableToggleGroup : ObservableBehaviour<int, UIToggleGroup>
    {
        public override int Value 
        {
            get => Target.CurrentState.Value;
            set => Target.CurrentState.Value = value;
        }
    }
}
