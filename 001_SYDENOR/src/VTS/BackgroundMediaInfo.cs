/*
 * Wraps a media reference and a black-background flag, which defaults to true, in a
 * sub-dictionary. One factory also migrates both values from older flat keys.
 */
namespace SYDENOR.VTS
{
	/// <summary>
	/// A tiny data class to hold media with black background option
	/// </summary>
	public class BackgroundMediaInfo : DataObject
	{
		public StringData MediaReference { get; private set; }
		public BoolData EnableBlackBackground { get; private set; }

		protected override void Create(bool isNew)
		{
			MediaReference = Data.GetOrCreate("m", "");
			EnableBlackBackground = Data.GetOrCreate("mb", true);
		}

		public static BackgroundMediaInfo GetOrCreate(DictionaryData dictionary, string key)
		{
			var info = new BackgroundMediaInfo();
			var dict = dictionary.GetOrCreateDictionary(key);
			info.Create(dict);
			return info;
		}

		/// <summary>
		/// When key already holds a dictionary, it is used as it is. Otherwise a new dictionary is
		/// created, and any old flat values are copied into it and removed from the parent.
		/// </summary>
		public static BackgroundMediaInfo GetOrCreate(DictionaryData dictionary, string key, string oldMediaKey, string oldBackgroundKey)
		{
			var info = new BackgroundMediaInfo();
			if (dictionary.TryGetDictionary(key, out var dict))
				info.Create(dict);
			else
			{
				dict = dictionary.GetOrCreateDictionary(key); // create
				info.Create(dict);

				var mediaReferenceData = dictionary.GetAndRemove<StringData>(oldMediaKey);
				if (mediaReferenceData != null)
					info.MediaReference.Value = mediaReferenceData.Value;

				var enableBlackBackgroundData = dictionary.GetAndRemove<BoolData>(oldBackgroundKey);
				if (enableBlackBackgroundData != null)
					info.EnableBlackBackground.Value = enableBlackBackgroundData.Value;
			}
			return info;
		}
	}
}
