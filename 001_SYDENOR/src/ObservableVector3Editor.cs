/*
 * Does the same for UIVector3Editor: the vector is exposed as a string through Serialize3 and
 * Vector3Utils.Create, and each editor change reaches OnUpdateSource.
 */
namespace SYDENOR
{
    public class ObservableVector3Editor : ObservableBehaviour<string, UIVector3Editor>
    {
        public override string Value
        {
            get { return Target.Value.Serialize3();  }
            set { Target.Value = Vector3Utils.Create(value, true); }
        }

        protected override void OnInit()
        {
            Target.OnValueChanged.AddListener(v => OnUpdateSource(v.Serialize3()));
        }
    }
}
