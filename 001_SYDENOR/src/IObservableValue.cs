/*
 * A readable, writable value with an event that carries its old and new values.
 */
namespace SYDENOR
{
    public interface IObservableValue<T>
    {
        T Value { get; set; }

        event ValueChangedEvent<T> OnValueChanged;
    }
}
