/*
 * Fixes ObservableValue to string; the parameterless constructor starts at string.Empty instead of
 * a default.
 */
namespace SYDENOR
{
    public class ObservableString : ObservableValue<string>
    {
        // Constructors
        //---------------------------------------------------------------------
        public ObservableString() : this(string.Empty) { }
        public ObservableString(string value) : base(value) { }
    }
}
