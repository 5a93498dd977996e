/*
 * Adapts a UISlider to ObservableBehaviour in four variants: float or int values, each reporting
 * either on every value change or only on the slider's OnEndEdit event. Every variant reads and
 * writes Target.value directly and forwards the reported value to OnUpdateSource.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SYDENOR
{
    public class ObservableSlider_Float : ObservableBehaviour<float, UISlider>
    {
        public override float Value 
        {
            get => Target.value;
            set => Target.value = value;
        }

        protected override void OnInit()
        {
            Target.onValueChanged.AddListener(OnUpdateSource);
        }
    }

    public class ObservableSlider_Float_End : ObservableBehaviour<float, UISlider>
    {
        public override float Value 
        {
            get => Target.value;
            set => Target.value = value;
        }

        protected override void OnInit()
        {
            Target.OnEndEdit.AddListener(OnUpdateSource);
        }
    }

    public class ObservableSlider_Int : ObservableBehaviour<int, UISlider>
    {
        public override int Value 
        {
            // The cast truncates toward zero, so a slider at 2.7 reads as 2 and one at -2.7 as -2.
            get => (int)Target.value;
            set => Target.value = (float)value;
        }

        protected override void OnInit()
        {
            // The listener truncates the same way as the getter, so the reported value equals what
            // Value returns.
            Target.onValueChanged.AddListener((float value)=>OnUpdateSource((int)value));
        }
    }

    public class ObservableSlider_Int_End : ObservableBehaviour<int, UISlider>
    {
        public override int Value 
        {
            get => (int)Target.value;
            set => Target.value = (float)value;
        }

        protected override void OnInit()
        {
            Target.OnEndEdit.AddListener((float value)=>OnUpdateSource((int)value));
        }
    }
}
