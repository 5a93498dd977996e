/*
 * Fixes ObservableValue to bool; both constructors only forward to the base class.
 */
namespace SYDENOR
{
    public class ObservableBool : ObservableValue<bool>
    {
        // Constructors
        //---------------------------------------------------------------------
        public ObservableBool() { }
        public ObservableBool(bool value) : base(value) { }
    }
}
