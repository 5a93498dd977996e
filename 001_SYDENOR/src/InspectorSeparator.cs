using System;

namespace SYDENOR
{
    /// <summary>
    /// A serialized field of this type only draws a separator line between groups of fields in the
    /// inspector; it carries no data at run time.
    /// </summary>
    [Serializable]
    public class InspectorSeparator
    {
    }
}
