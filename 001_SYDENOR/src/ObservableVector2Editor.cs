/*
 * Adapts a UIVector2Editor to a string-valued observable: it reads and writes the vector through
 * Serialize2 and Vector2Utils.Create, and forwards editor changes to OnUpdateSource.
 */
namespace SYDENOR
{
    public class ObservableVector2Editor : ObservableBehaviour<string, UIVector2Editor>
    {
        public override string Value
        {
            get { return Target.Value.Serialize2();  }
            set { Target.Value = Vector2Utils.Create(value, true); }
        }

        protected override void OnInit()
        {
            Target.OnValueChanged.AddListener(v => OnUpdateSource(v.Serialize2()));
        }
    }
}
