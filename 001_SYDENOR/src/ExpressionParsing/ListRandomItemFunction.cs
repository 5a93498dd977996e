/*
 * Registers "rand", which returns an item that the RandomItem extension picks from the list.
 * Repeated calls on the same list can differ, as the example shows.
 */
namespace SYDENOR.ExpressionParsing
{
	public class ListRandomItemFunction : Function
	{
		public ListRandomItemFunction() : base("rand") =>
			AddOverload<object, System.Collections.Generic.List<object>>(list => list.RandomItem(), "#{0}([13,21,17,8]);17;{0}([13,21,17,8]);21");
	}
}
