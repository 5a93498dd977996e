using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing
{
	public class DictionaryGetKeysFunction : Function
	{
		public DictionaryGetKeysFunction() : base("getKeys") =>
			AddOverload<List<object>, Dictionary<string, object>>(
				obj =>
				{
					List<object> list = new List<object>();
					// Copy the keys in a list to avoid reference to the dictionary
					foreach (string key in obj.Keys)
						list.Add(key);
					return list;
				}, "#{0}({'foo':3,'bar':5});['foo','bar']");
	}
}
