/*
 * Holds one value and raises OnValueChanged with the previous and new value whenever an assigned
 * value differs.
 */
using System;
namespace SYDENOR
{
	public class ObservableValue<T> : IObservableValue<T>
	{
		public event ValueChangedEvent<T> OnValueChanged = (a, b, c) => { };

		protected T _value;
		public virtual T Value
		{
			get { return _value; }
			set
			{
				if (!object.Equals(_value, value))
				{
					T previousValue = _value;
					_value = value;
					OnValueChanged(this, previousValue, value);
				}
			}
		}

		public ObservableValue()
		{
		}

		public ObservableValue(T value)
		{
			// Goes through the setter, so unequal initial values raise the event.
			Value = value;
		}
	}
}
