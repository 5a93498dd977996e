/*
 * Fixes ObservableValue to float; both constructors only forward to the base class.
 */
namespace SYDENOR
{
    public class ObservableFloat : ObservableValue<float>
    {
        // Constructors
        //---------------------------------------------------------------------
        public ObservableFloat() { }
        public ObservableFloat(float value) : base(value) { }
    }
}
