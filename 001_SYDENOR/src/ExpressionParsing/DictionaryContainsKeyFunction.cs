/*
 * Registers "containsKey", which reports whether a dictionary holds a given string key; it checks
 * keys, not values.
 */
namespace SYDENOR.ExpressionParsing
{
	public class DictionaryContainsKeyFunction : Function
	{
		public DictionaryContainsKeyFunction() : base("containsKey") =>
			AddOverload<bool, System.Collections.Generic.Dictionary<string, object>, string>(
				(obj, value) => obj.ContainsKey(value),
				"#{0}({'foo':3,'bar':5}, 'bar');true;{0}({'foo':3,'bar':5}, 'qix');false");
	}
}
