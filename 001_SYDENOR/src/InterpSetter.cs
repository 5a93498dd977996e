/*
 * Setter delegate that takes one value of type T and returns nothing.
 */
namespace SYDENOR
{
	public delegate void InterpSetter<T>(T arg);
}
