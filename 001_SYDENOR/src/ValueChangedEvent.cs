/*
 * Value change handler given the sender plus its old and new values.
 */
namespace SYDENOR
{

    public delegate void ValueChangedEvent<T>(IObservableValue<T> sender, T oldValue, T newValue);
}
