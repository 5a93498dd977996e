/*
 * Keeps two observable dictionaries with the same key type in sync, leaving value conversion to
 * subclasses. Clears and removals are forwarded here by key alone, while additions and value
 * changes are abstract so a subclass decides how a source value becomes a target value and back.
 * Every forward goes through TryUpdateTarget or TryUpdateSource, whose guard flags stop the
 * mirrored dictionary's own events from bouncing back.
 */
namespace SYDENOR {
    public abstract class AbstractDictionaryBind<K, SV, TV> : AbstractGenericBind<IObservableDictionary<K, SV>, IObservableDictionary<K, TV>> {
        protected AbstractDictionaryBind(IObservableDictionary<K, SV> source, IObservableDictionary<K, TV> target) : base(source, target, EBindType.TwoWay) { }
        protected AbstractDictionaryBind(IObservableDictionary<K, SV> source, IObservableDictionary<K, TV> target, EBindType bindType) : base(source, target, bindType) { }

        /// <summary>
        /// Full resync from the authoritative side: TwoWay and OneWay rebuild the target from the
        /// source, OneWayToSource rebuilds the source from the target. The clear runs with the
        /// opposite side's guard lowered so the cleared dictionary's OnClear does not wipe the
        /// authoritative one, then each entry is replayed through the add handler.
        /// </summary>
        protected override void UpdateBind() {
            if (BindType != EBindType.OneWayToSource) {
                _allowSourceUpdate = false;
                Target.Clear();
                _allowSourceUpdate = true;
                foreach (var kvp in Source)
                    Source_OnKeyValueAdded(Source, kvp.Key, kvp.Value);
            } else {
                _allowTargetUpdate = false;
                Source.Clear();
                _allowTargetUpdate = true;
                foreach (var kvp in Target)
                    Target_OnKeyValueAdded(Target, kvp.Key, kvp.Value);
            }
        }

        protected override void SubscribeToEvents() {
            Source.OnClear += Source_OnClear;
            Source.OnKeyValueAdded += Source_OnKeyValueAdded;
            Source.OnKeyValueRemoved += Source_OnKeyValueRemoved;
            Source.OnKeyValueChanged += Source_OnKeyValueChanged;

            Target.OnClear += Target_OnClear;
            Target.OnKeyValueAdded += Target_OnKeyValueAdded;
            Target.OnKeyValueRemoved += Target_OnKeyValueRemoved;
            Target.OnKeyValueChanged += Target_OnKeyValueChanged;
        }

        protected override void UnsubscribeFromEvents() {
            Source.OnClear -= Source_OnClear;
            Source.OnKeyValueAdded -= Source_OnKeyValueAdded;
            Source.OnKeyValueRemoved -= Source_OnKeyValueRemoved;
            Source.OnKeyValueChanged -= Source_OnKeyValueChanged;

            Target.OnClear -= Target_OnClear;
            Target.OnKeyValueAdded -= Target_OnKeyValueAdded;
            Target.OnKeyValueRemoved -= Target_OnKeyValueRemoved;
            Target.OnKeyValueChanged -= Target_OnKeyValueChanged;
        }

        /// <summary>
        /// Clear and removal need no value conversion, so they are forwarded by key alone.
        /// </summary>
        protected void Source_OnClear(IObservableDictionary<K, SV> sender, System.Collections.Generic.List<K> keys, System.Collections.Generic.List<SV> values) { TryUpdateTarget(() => { Target.Clear(); }); }
        protected void Source_OnKeyValueRemoved(IObservableDictionary<K, SV> sender, K key, SV value) { TryUpdateTarget(() => { Target.Remove(key); }); }

        protected void Target_OnClear(IObservableDictionary<K, TV> sender, System.Collections.Generic.List<K> keys, System.Collections.Generic.List<TV> values) { TryUpdateSource(() => { Source.Clear(); }); }
        protected void Target_OnKeyValueRemoved(IObservableDictionary<K, TV> sender, K key, TV value) { TryUpdateSource(() => { Source.Remove(key); }); }

        /// <summary>
        /// Subclasses must route these through TryUpdateTarget or TryUpdateSource so the direction
        /// and echo-guard rules still apply.
        /// </summary>
        protected abstract void Source_OnKeyValueAdded(IObservableDictionary<K, SV> sender, K key, SV value);
        protected abstract void Source_OnKeyValueChanged(IObservableDictionary<K, SV> sender, K key, SV oldValue, SV newValue);

        protected abstract void Target_OnKeyValueAdded(IObservableDictionary<K, TV> sender, K key, TV value);
        protected abstract void Target_OnKeyValueChanged(IObservableDictionary<K, TV> sender, K key, TV oldValue, TV newValue);
    }
}
