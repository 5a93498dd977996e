/*
 * Keeps two observable lists of different item types in step by converting each inserted or
 * replaced item in the matching direction. Each direction runs only while its converter is set, so
 * leaving TargetToSourceConverter null stops target inserts and replacements from reaching the
 * source even under TwoWay.
 */
using System;

namespace SYDENOR
{
    public class ListConverterBind<SV, TV> : AbstractListBind<SV, TV>, IConverterBind<SV, TV>
    {
        #region Public properties
        public Converter<SV, TV> SourceToTargetConverter { get; set; } = null;
        public Converter<TV, SV> TargetToSourceConverter { get; set; } = null;
        #endregion
        #region Constructors
        public ListConverterBind(IObservableList<SV> source, IObservableList<TV> target) : base(source, target, EBindType.TwoWay) { }

        public ListConverterBind(IObservableList<SV> source, IObservableList<TV> target, EBindType bindType) : base(source, target, bindType) { }
        #endregion
        #region Protected methods
        protected override void OnSourceItemInsert(IObservableList<SV> sender, int index, SV item)
        {
            if (SourceToTargetConverter != null)
            {
                // The converted item goes in at the same index, keeping the lists aligned: an
                // insert at source index 2 becomes Target.Insert(2, converted item).
                TryUpdateTarget(() => Target.Insert(index, SourceToTargetConverter(item)));
            }
        }

        protected override void OnSourceItemChanged(IObservableList<SV> sender, int index, SV oldItem, SV newItem)
        {
            if (SourceToTargetConverter != null)
            {
                // A replacement writes only the slot at the changed index; the old item is not
                // used.
                TryUpdateTarget(() => Target[index] = SourceToTargetConverter(newItem));
            }
        }

        protected override void OnTargetItemInsert(IObservableList<TV> sender, int index, TV item)
        {
            if (TargetToSourceConverter != null)
            {
                TryUpdateSource(() => Source.Insert(index, TargetToSourceConverter(item)));
            }
        }

        protected override void OnTargetItemChanged(IObservableList<TV> sender, int index, TV oldItem, TV newItem)
        {
            if (TargetToSourceConverter != null)
            {
                TryUpdateSource(() => Source[index] = TargetToSourceConverter(newItem));
            }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Setting the properties directly skips the UpdateBind call made here; the
        /// target-to-source converter defaults to null.
        /// </summary>
        public void SetConverters(Converter<SV, TV> sourceToTarget, Converter<TV, SV> targetToSource = null)
        {
            SourceToTargetConverter = sourceToTarget;
            TargetToSourceConverter = targetToSource;
            UpdateBind();
        }

        /// <summary>
        /// Base Destroy runs first, then both converters are dropped so the bind no longer
        /// references them.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            SourceToTargetConverter = null;
            TargetToSourceConverter = null;
        }
        #endregion
    }
}
