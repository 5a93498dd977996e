/*
 * Keeps one LocalizationData per localization type string, paired with the UILocalizer objects
 * that show its texts, behind a singleton. A type's localization must be added before localizers
 * of that type can register, since AddLocalizer only joins an existing group. SetLanguage raises
 * ChangedLang and then calls Apply on each registered localizer, pruning null entries. The static
 * App helpers go through the APP type on the singleton instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SYDENOR.Localization
{
	/// <summary>
	/// Handles the localization inside the App.
	/// </summary>
	public class LocalizationManager : PersistentSingleton<LocalizationManager>
	{
		public const string APP = "APP";

		/// <summary>
		/// Starts as an empty delegate so OnLangChanged can invoke it with no null check when
		/// nobody subscribed.
		/// </summary>
		public event ChangedLangHandler ChangedLang = delegate { };

		public delegate void ChangedLangHandler(object sender, string localType, string localKey);

		protected virtual void OnLangChanged(string localType, string localKey)
		{
			ChangedLang(this, localType, localKey);
		}

		class LocalizeGroup
		{
			public LocalizationData Localization { get; set; }
			public List<UILocalizer> Localizers { get; private set; }

			public LocalizeGroup()
			{
				Localizers = new List<UILocalizer>();
			}
		}

		Dictionary<string, LocalizeGroup> _localizations = new Dictionary<string, LocalizeGroup>();

		public void AddLocalizer(UILocalizer localizer, string type)
		{
			if (_localizations == null)
			{
				_localizations = new Dictionary<string, LocalizeGroup>();
			}

			LocalizeGroup group;
			// Registration is dropped without notice if no localization was added for this type
			// yet.
			if (_localizations.TryGetValue(type, out group))
			{
				group.Localizers.AddIfNew(localizer);
			}
		}

		public void RemoveLocalizer(UILocalizer localizer, string type)
		{
			LocalizeGroup group;
			if (_localizations.TryGetValue(type, out group))
			{
				group.Localizers.Remove(localizer);
			}
		}

		public void AddLocalization(string localizationType, LocalizationData localization)
		{
			LocalizeGroup group;
			// Reusing the existing group keeps its registered localizers when the data for a type
			// is replaced.
			if(!_localizations.TryGetValue(localizationType, out group))
			{
				group = new LocalizeGroup();
			}

			group.Localization = localization;

			_localizations[localizationType] = group;
		}

		public LocalizationData GetLocalization(string localizationType)
		{
			// Dictionary indexer, so a type that was never added throws KeyNotFoundException.
			return _localizations[localizationType].Localization;
		}

		public void RemoveLocalization(string localizationType)
		{
			_localizations.Remove(localizationType);
		}		

		/// <summary>
		/// Set the language for the UILocalizer.
		/// </summary>
		/// <param name="languageKey">Language key.</param>
		public void SetLanguage(string localizationType, string languageKey)
		{
			LocalizeGroup group;
			if(_localizations.TryGetValue(localizationType, out group))
			{
				// SetCurrentLanguage ignores a key that was not loaded, yet the event and Apply
				// calls below still run, with the old current language.
				group.Localization.SetCurrentLanguage(languageKey);
				
				OnLangChanged(localizationType, languageKey);

				// Walking from the end lets RemoveAt drop a null entry without skipping the entry
				// after it.
				for(int i = group.Localizers.Count - 1; i >= 0; i--)
				{
					UILocalizer localizer = group.Localizers[i];
					if(localizer != null)
					    localizer.Apply();
					else
                    {
						Debug.LogWarning("Removed null UILocalizer");
						group.Localizers.RemoveAt(i);
                    }
				}
			}
		}

		public string GetAppLanguage()
		{
			return GetLanguage(APP);
		}

		public bool HasAppLanguage(string languageKey)
        {
			LocalizeGroup group;
			if (_localizations.TryGetValue(APP, out group))
			{
				return group.Localization.HasLanguage(languageKey);
			}

			return false;
		}

		/// <summary>
		/// Gets the current language.
		/// </summary>
		/// <returns>The language.</returns>
		public string GetLanguage(string localizationType)
		{
			LocalizeGroup group;
			if (_localizations.TryGetValue(localizationType, out group))
			{
				return group.Localization.CurrentLanguage;
			}

			return null;
		}

		/// <summary>
		/// Returns the available languages of the handler
		/// </summary>
		/// <returns>All languages available</returns>
		public Dictionary<string, string> GetLanguages(string localizationType)
		{
			LocalizeGroup group;
			if (_localizations.TryGetValue(localizationType, out group))
			{
				List<string> keys = group.Localization.GetAvailableLanguages();
				List<string> values = group.Localization.GetAvailableLanguagesNames();

				Dictionary<string, string> names = new Dictionary<string, string>();
				// Keys and names are paired by index, as both lists enumerate the same
				// loaded-language dictionary; the loop stops at the shorter list.
				for (int i = 0; i < keys.Count && i < values.Count; i++)
				{
					names.Add(keys[i], values[i]);
				}

				return names;
			}

			return null;
		}

		/// <summary>
		/// Gets the text from the current language as a text ObsLocalizedString.
		/// </summary>
		/// <returns>The text ObsLocalizedString.</returns>
		/// <param name="textKey">Text key.</param>
		public StringData GetStringData(string localizationType, string textKey)
		{
			LocalizeGroup group;
			if (_localizations.TryGetValue(localizationType, out group))
			{
				return group.Localization.GetStringData(textKey);
			}

			return null;
		}

		public string GetText(string localizationType, string textKey, string defaultValue="")
		{
			StringData data = GetStringData(localizationType, textKey);
			// Null only for an unknown type; a missing key in a known type still returns a
			// StringData from the parent fallback chain, so defaultValue is not used then.
			if (data == null)
				return defaultValue;

			return data.Value;
		}

		public static string GetAppText(string textKey, string defaultValue="")
		{
			if(!string.IsNullOrEmpty(textKey))
            {
				return LocalizationManager.Instance.GetText(LocalizationManager.APP, textKey, defaultValue);
			}
			else
            {
				return defaultValue;
            }
		}

		public static bool HasAppText(string textKey)
        {
			return TryGetAppText(textKey, out _);
		}

		public static bool TryGetAppText(string textKey, out string result)
		{
			// Unlike GetAppText, this throws KeyNotFoundException when no APP localization was
			// added, and the lookup runs with error logging off.
			return LocalizationManager.Instance.GetLocalization(APP).TryGetString(textKey, out result);
		}
	}

	public static class LocalizationUtils
	{
		public static string CreateTextList(List<string> keys)
		{
			string result = string.Empty;
			// One key gives its text alone; several give numbered lines, e.g. two keys give "1. "
			// in bold plus the first text, a newline, then "2. " in bold plus the second. An empty
			// list gives an empty string.
			if (keys.Count == 1)
				result += Loc.Get(keys[0]);
			else
			{
				for (int i = 0; i < keys.Count; i++)
				{
					if (i > 0) result += "\n";
					result += ((i + 1).ToString() + ". ").ToBold() + Loc.Get(keys[i]);
				}
			}

			return result;
		}
	}
}
