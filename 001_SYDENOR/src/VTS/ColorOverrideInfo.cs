/*
 * Stores whether colors are overridden, plus background and content colors as hex strings. Lets a
 * component rerun an action whenever any of the three values changes.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
	public class ColorOverrideInfo : DataObject
	{
		public BoolData Override { get; private set; }
		public StringData Color { get; private set; }
		public StringData ContentColor { get; private set; }

		protected override void Create(bool isNew)
		{
			Override = Data.GetOrCreate("o", "OverrideColors", false);
			Color = Data.GetOrCreate("b", "BackgroundColor", "#E87016");
			ContentColor = Data.GetOrCreate("c", "TextColor", "#FFFFFF");
		}

		public static ColorOverrideInfo GetOrCreate(DictionaryData dictionary, string key)
		{
			var info = new ColorOverrideInfo();
			var dict = dictionary.GetOrCreateDictionary(key);
			info.Create(dict);
			return info;
		}
	}

	public static class ColorOverrideInfoExtensions
	{
		public static void SetActionOnChange(this Component container, ColorOverrideInfo colorOverrideInfo, System.Action action, bool triggerAction = false)
		{
			// One ActionOnChange per GameObject is reused, and the same action is registered on
			// all three values. With triggerAction, the action also runs once right away.
			ActionOnChange aoc = container.gameObject.GetOrAddComponent<ActionOnChange>();
			aoc.AddValueChangeAction(colorOverrideInfo.Override, action);
			aoc.AddValueChangeAction(colorOverrideInfo.Color, action);
			aoc.AddValueChangeAction(colorOverrideInfo.ContentColor, action);

			if (triggerAction)
				action();
		}
	}
}
