/*
 * Dictionary bind that converts values with two delegates while keys pass through unchanged. Each
 * direction runs only when its converter is set, so a bind with only SourceToTargetConverter acts
 * one-way even if BindType is TwoWay. Because the base constructor syncs before any converter is
 * assigned, the initial sync only clears the non-authoritative side; SetConverters then performs
 * the real copy.
 */
using System;

namespace SYDENOR {
    public class DictionaryConverterBind<K, SV, TV> : AbstractDictionaryBind<K, SV, TV>, IConverterBind<SV, TV> {
        public Converter<SV, TV> SourceToTargetConverter { get; set; }
        public Converter<TV, SV> TargetToSourceConverter { get; set; }

        public DictionaryConverterBind(IObservableDictionary<K, SV> source, IObservableDictionary<K, TV> target) : base(source, target, EBindType.TwoWay) { }
        public DictionaryConverterBind(IObservableDictionary<K, SV> source, IObservableDictionary<K, TV> target, EBindType bindType) : base(source, target, bindType) { }

        protected override void Source_OnKeyValueAdded(IObservableDictionary<K, SV> sender, K key, SV value) {
            // A null converter drops the change silently rather than copying unconverted values.
            if (SourceToTargetConverter == null)
                return;

            TryUpdateTarget(() => { Target.Add(key, SourceToTargetConverter(value)); });
        }
        protected override void Source_OnKeyValueChanged(IObservableDictionary<K, SV> sender, K key, SV oldValue, SV newValue) {
            if (SourceToTargetConverter == null)
                return;

            TryUpdateTarget(() => { Target[key] = SourceToTargetConverter(newValue); });
        }

        protected override void Target_OnKeyValueAdded(IObservableDictionary<K, TV> sender, K key, TV value) {
            if (TargetToSourceConverter == null)
                return;

            TryUpdateSource(() => { Source.Add(key, TargetToSourceConverter(value)); });
        }
        protected override void Target_OnKeyValueChanged(IObservableDictionary<K, TV> sender, K key, TV oldValue, TV newValue) {
            if (TargetToSourceConverter == null)
                return;

            TryUpdateSource(() => { Source[key] = TargetToSourceConverter(newValue); });
        }

        /// <summary>
        /// Replaces both converters, so passing a single argument clears the reverse converter,
        /// then resyncs from scratch: the non-authoritative side is cleared and refilled through
        /// the new converter.
        /// </summary>
        public void SetConverters(Converter<SV, TV> sourceToTarget, Converter<TV, SV> targetToSource = null) {
            SourceToTargetConverter = sourceToTarget;
            TargetToSourceConverter = targetToSource;
            UpdateBind();
        }

        /// <summary>
        /// Base teardown runs first; the converters are then released as well.
        /// </summary>
        public override void Destroy() {
            base.Destroy();
            SourceToTargetConverter = null;
            TargetToSourceConverter = null;
        }
    }
}
