/*
 * Provides binding subclasses that route writes from a target back into a source data node through
 * the undo/redo collector. On each write, if the source's root is a CommandDataRoot, the base
 * write runs inside that root's Collector.RecordCommand call. Otherwise the base write runs
 * directly. List bindings override TryUpdateSource and value bindings override OnUpdateSource. The
 * target-update path is left unchanged.
 */
using System;

namespace SYDENOR
{
    /// <summary>
    /// represents a ListBind who will register undo/redo on source update
    /// </summary>
    public class ListDataBind : ListBind<AbstractData>
    {
        /// <summary>
        /// The two-argument constructors default to EBindType.TwoWay.
        /// </summary>
        public ListDataBind(ListData source, IObservableList<AbstractData> target) : this(source,target, EBindType.TwoWay)
        {
            
        }

        public ListDataBind(ListData source, IObservableList<AbstractData> target, EBindType bindType) : base(source, target, bindType)
        {
        }

        protected override void TryUpdateSource(System.Action action)
        {
            // The root is read from the source on every write rather than cached, so a source now
            // under a different root is recorded through that root's collector.
            if (((ListData)Source).Root is CommandDataRoot root)
            {
                // The base write is deferred into the lambda, so it runs within RecordCommand
                // rather than before it, and the collector sees the changes it produces.
                root.Collector.RecordCommand(() => base.TryUpdateSource(action), false);
            }
            else
            {
                base.TryUpdateSource(action);
            }
        }
    }

    /// <summary>
    /// represents a ListDataConverterBind who will register undo/redo on source update
    /// </summary>
    public class ListDataConverterBind<T> : ListConverterBind<AbstractData, T>
    {
        public ListDataConverterBind(ListData source, IObservableList<T> target):this(source,target, EBindType.TwoWay)
        {
            
        }
        public ListDataConverterBind(ListData source, IObservableList<T> target, EBindType bindType) : base(source, target, bindType)
        {
        }

        protected override void TryUpdateSource(System.Action action)
        {
            if (((ListData)Source).Root is CommandDataRoot root)
            {
                root.Collector.RecordCommand(() => base.TryUpdateSource(action), false);
            }
            else
            {
                base.TryUpdateSource(action);
            }
        }
    }

    /// <summary>
    /// represents a ValueBind who will register undo/redo on source update
    /// </summary>
    public class ValueDataBind<T> : ValueBind<T>
    {
        public ValueDataBind(ValueData<T> source, IObservableValue<T> target) : this(source,target, EBindType.TwoWay)
        {
            
        }

        public ValueDataBind(ValueData<T> source, IObservableValue<T> target, EBindType bindType) : base(source, target, bindType)
        {
        }

        protected override void OnUpdateSource(T value)
        {
            // Same routing as the list bindings, applied to a single value write.
            if (((ValueData<T>)Source).Root is CommandDataRoot root)
            {
                root.Collector.RecordCommand(() => base.OnUpdateSource(value), false);
            }
            else
            {
                base.OnUpdateSource(value);
            }
        }
    }

    /// <summary>
    /// represents a ValueConverterBind who will register undo/redo on source update
    /// </summary>
    public class ValueDataConverterBind<S, T> : ValueConverterBind<S, T>
    {
        /// <summary>
        /// This constructor passes TwoWay straight to the base constructor instead of chaining to
        /// its own three-argument overload; the resulting binding type is the same.
        /// </summary>
        public ValueDataConverterBind(ValueData<S> source, IObservableValue<T> target) : base(source, target, EBindType.TwoWay)
        {
        }

        public ValueDataConverterBind(ValueData<S> source, IObservableValue<T> target, EBindType bindType) : base(source, target, bindType)
        {
        }

        protected override void OnUpdateSource(T value)
        {
            if (((ValueData<S>)Source).Root is CommandDataRoot root)
            {
                root.Collector.RecordCommand(() => base.OnUpdateSource(value), false);
            }
            else
            {
                base.OnUpdateSource(value);
            }
        }
    }
}
