/*
 * Fixes ObservableValue to int; both constructors only forward to the base class.
 */
namespace SYDENOR
{
    public class ObservableInt : ObservableValue<int>
    {
        // Constructors
        //---------------------------------------------------------------------
        public ObservableInt() { }
        public ObservableInt(int value) : base(value) { }
    }
}
