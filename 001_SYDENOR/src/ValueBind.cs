/*
 * Binds two observable values of the same type, copying a value across unchanged; the base class
 * decides when each direction runs, according to the bind type.
 */
namespace SYDENOR
{
    public class ValueBind<V> : AbstractValueBind<V, V>
    {
        public ValueBind(IObservableValue<V> source, IObservableValue<V> target) : base(source, target, EBindType.TwoWay) { }

        public ValueBind(IObservableValue<V> source, IObservableValue<V> target, EBindType bindType) : base(source, target, bindType) { }

        protected override void OnUpdateSource(V value)
        {
            Source.Value = value;
        }

        protected override void OnUpdateTarget(V value)
        {
            Target.Value = value;
        }
    }
}
