/*
 * Binds observable values of different types through a pair of converters, one per direction. A
 * direction whose converter is null does nothing, so setting only SourceToTargetConverter leaves
 * the source untouched by target changes even under TwoWay.
 */
using System;

namespace SYDENOR
{
    public class ValueConverterBind<SV, TV> : AbstractValueBind<SV, TV>, IConverterBind<SV, TV>
    {
        #region Public properties
        public Converter<SV, TV> SourceToTargetConverter { get; set; } = null;
        public Converter<TV, SV> TargetToSourceConverter { get; set; } = null;
        #endregion
        #region Constructors
        public ValueConverterBind(IObservableValue<SV> source, IObservableValue<TV> target) : base(source, target, EBindType.TwoWay) { }

        public ValueConverterBind(IObservableValue<SV> source, IObservableValue<TV> target, EBindType bindType) : base(source, target, bindType) { }
        #endregion
        #region Protected methods
        protected override void OnUpdateSource(TV value)
        {
            if (TargetToSourceConverter != null)
                Source.Value = TargetToSourceConverter(value);
        }

        protected override void OnUpdateTarget(SV value)
        {
            if (SourceToTargetConverter != null)
                Target.Value = SourceToTargetConverter(value);
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Setting the properties directly skips this UpdateBind call; the target-to-source
        /// converter defaults to null.
        /// </summary>
        public void SetConverters(Converter<SV, TV> sourceToTarget, Converter<TV, SV> targetToSource = null)
        {
            SourceToTargetConverter = sourceToTarget;
            TargetToSourceConverter = targetToSource;
            UpdateBind();
        }

        /// <summary>
        /// Converters are cleared after the base tear-down so the bind stops referencing them.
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
