/*
 * Dictionary bind where both sides share key and value types, so entries are copied across
 * unchanged.
 */
namespace SYDENOR {
    public class DictionaryBind<K, V> : AbstractDictionaryBind<K, V, V> {
        public DictionaryBind(IObservableDictionary<K, V> source, IObservableDictionary<K, V> target) : base(source, target, EBindType.TwoWay) { }
        public DictionaryBind(IObservableDictionary<K, V> source, IObservableDictionary<K, V> target, EBindType bindType) : base(source, target, bindType) { }

        /// <summary>
        /// Values pass through as they are; any exception raised by Add or the indexer on the other
        /// side is caught and logged by the guarded helper.
        /// </summary>
        protected override void Source_OnKeyValueAdded(IObservableDictionary<K, V> sender, K key, V value) { TryUpdateTarget(() => { Target.Add(key, value); }); }
        protected override void Source_OnKeyValueChanged(IObservableDictionary<K, V> sender, K key, V oldValue, V newValue) { TryUpdateTarget(() => { Target[key] = newValue; }); }

        protected override void Target_OnKeyValueAdded(IObservableDictionary<K, V> sender, K key, V value) { TryUpdateSource(() => { Source.Add(key, value); }); }
        protected override void Target_OnKeyValueChanged(IObservableDictionary<K, V> sender, K key, V oldValue, V newValue) { TryUpdateSource(() => { Source[key] = newValue; }); }
    }
}
