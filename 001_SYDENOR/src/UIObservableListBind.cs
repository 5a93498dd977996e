/*
 * Binds DictionaryData to an observable dictionary in two forms: one passes the values through
 * unchanged, and the other converts them to T. When the data's Root is a CommandDataRoot, each
 * update of the source is passed to that root's collector through RecordCommand instead of running
 * directly. Otherwise both behave exactly like their base binds, and both default to TwoWay.
 */
using System;

namespace SYDENOR {
    public class DictionaryDataBind : DictionaryBind<string, AbstractData> {

        public DictionaryDataBind(DictionaryData source, IObservableDictionary<string, AbstractData> target) : this(source, target, EBindType.TwoWay) { }

        public DictionaryDataBind(DictionaryData source, IObservableDictionary<string, AbstractData> target, EBindType bindType) : base(source, target, bindType) {
        }

        protected override void TryUpdateSource(Action action) {
            // Source is cast back to DictionaryData, the type both constructors accept.
            if(((DictionaryData)Source).Root is CommandDataRoot commandDataRoot) {
                // The base update is wrapped in a lambda and handed to RecordCommand instead of
                // being called here.
                commandDataRoot.Collector.RecordCommand(() => base.TryUpdateSource(action));
            }
            else {
                base.TryUpdateSource(action);
            }
        }
    }

    public class DictionaryDataConverterBind<T> : DictionaryConverterBind<string, AbstractData, T> {

        public DictionaryDataConverterBind(DictionaryData source, IObservableDictionary<string, T> target) : this(source, target, EBindType.TwoWay) { }

        public DictionaryDataConverterBind(DictionaryData source, IObservableDictionary<string, T> target, EBindType bindType) : base(source, target, bindType) {
        }

        protected override void TryUpdateSource(Action action) {
            // Same routing as DictionaryDataBind, applied to the converting bind.
            if (((DictionaryData)Source).Root is CommandDataRoot commandDataRoot) {
                commandDataRoot.Collector.RecordCommand(() => base.TryUpdateSource(action));
            }
            else {
                base.TryUpdateSource(action);
            }
        }
    }
}
