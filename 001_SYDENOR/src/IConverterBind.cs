/*
 * Holds converters in both directions between source and target types; SetConverters makes the
 * reverse converter optional, defaulting to null.
 */
using System;

namespace SYDENOR
{
    public interface IConverterBind<SV, TV>
    {
        Converter<SV, TV> SourceToTargetConverter { get; set; }
        Converter<TV, SV> TargetToSourceConverter { get; set; }

        void SetConverters(Converter<SV, TV> sourceToTarget, Converter<TV, SV> targetToSource = null);
    }
}
