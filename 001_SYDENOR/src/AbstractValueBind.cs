/*
 * Binds two observable single values of possibly different types, leaving conversion to
 * OnUpdateSource and OnUpdateTarget.
 */
namespace SYDENOR {
    public abstract class AbstractValueBind<SV, TV> : AbstractGenericBind<IObservableValue<SV>, IObservableValue<TV>> {
        protected AbstractValueBind(IObservableValue<SV> source, IObservableValue<TV> target) : base(source, target, EBindType.TwoWay) { }
        protected AbstractValueBind(IObservableValue<SV> source, IObservableValue<TV> target, EBindType bindType) : base(source, target, bindType) { }

        /// <summary>
        /// Initial sync reuses the change handler, passing the current value as both old and new,
        /// so the authoritative side's value takes the same guarded path as a real change.
        /// </summary>
        protected override void UpdateBind() {
            if (BindType != EBindType.OneWayToSource) {
                Source_OnValueChanged(Source, Source.Value, Source.Value);
            } else {
                Target_OnValueChanged(Target, Target.Value, Target.Value);
            }
        }

        protected override void SubscribeToEvents() {
            Source.OnValueChanged += Source_OnValueChanged;
            Target.OnValueChanged += Target_OnValueChanged;
        }

        protected override void UnsubscribeFromEvents() {
            Source.OnValueChanged -= Source_OnValueChanged;
            Target.OnValueChanged -= Target_OnValueChanged;
        }

        /// <summary>
        /// The old value is ignored; only the new value reaches the subclass.
        /// </summary>
        private void Source_OnValueChanged(IObservableValue<SV> sender, SV oldValue, SV newValue) { TryUpdateTarget(() => { OnUpdateTarget(newValue); } ); }
        private void Target_OnValueChanged(IObservableValue<TV> sender, TV oldValue, TV newValue) { TryUpdateSource(() => { OnUpdateSource(newValue); }); }

        /// <summary>
        /// Called inside the guard, so setting the other side here will not bounce back.
        /// </summary>
        protected abstract void OnUpdateSource(TV value);
        protected abstract void OnUpdateTarget(SV value);
    }
}
