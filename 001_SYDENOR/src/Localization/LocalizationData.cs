using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SYDENOR.Localization
{
	/// <summary>
	/// Holds texts for several languages by key. Each key can have one parent that is used when a
	/// text is missing or empty.
	/// </summary>
	public class LocalizationData
	{
		const string DEFAULT_LANGUAGE_KEY = "EN";

		Dictionary<string, Language> _loadedLanguages;
		Dictionary<string, string> _parentLanguages;

		/// <summary>
		/// Gets the current language name (like French).
		/// </summary>
		public string CurrentLanguage { get; private set; }

		class Language
		{
			public string name;
			public DictionaryData texts;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Localization"/> class. Should only be instantiated by UILocalizer.
		/// </summary>
		public LocalizationData()
		{
			_loadedLanguages = new Dictionary<string, Language>();
			_parentLanguages = new Dictionary<string, string>();
		}
		
		/// <summary>
		/// Adds a language.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="languageKey">Language key.</param>
		/// <param name="json">Json.</param>
		public void AddLanguage(string name, string languageKey, string json)
		{
			Language language = new Language();
			// Adding a key that already exists replaces that language's texts. The first language
			// added becomes the current one.
			_loadedLanguages[languageKey] = language;
			language.name = name;	
			language.texts = (DictionaryData) DataFactory.CreateFromJson(json);
			if(CurrentLanguage == null)
			{
				SetCurrentLanguage(languageKey);
			}
		}

		/// <summary>
		/// Only one parent is kept per key; a later call replaces it and logs a warning.
		/// </summary>
		public void AddParentLanguage(string languageKey, string languageParentKey)
		{
			if(_parentLanguages.ContainsKey(languageKey))
			{
				Debug.LogWarning(languageKey + " parent is already defined with " + _parentLanguages[languageKey] + ". This will be replaced by " + languageParentKey);
				_parentLanguages[languageKey] = languageParentKey;
			}
			else
			{
				_parentLanguages.Add(languageKey, languageParentKey);
			}
		}
		
		/// <summary>
		/// Removes the language. Will only remove the language if there are other languages to fallback upon.
		/// </summary>
		public bool RemoveLanguage(string languageKey)
		{
			// The parent link is dropped even if the language itself is then not removed or the
			// call throws.
			if(_parentLanguages.ContainsKey(languageKey))
			{
				_parentLanguages.Remove(languageKey);
			}

			if (_loadedLanguages.ContainsKey(languageKey))
			{
				// Removing the only language throws, so at least one language is always left to
				// fall back on.
				if (_loadedLanguages.Count > 1)
				{
					if(_loadedLanguages.Remove(languageKey))
					{
						if (CurrentLanguage == languageKey)
						{
							//Set new current language if we removed the current one
							SetCurrentLanguage(_loadedLanguages.GetFirstKey());
						}
						return true;

					}
					else
						return false;
				}
				else
				{
					throw new Exception("You are trying to remove the last language, this action is forbidden : " + languageKey);
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// This can leave no languages at all. CurrentLanguage keeps its old key, so a later
		/// AddLanguage does not make its language current.
		/// </summary>
		public void RemoveAllLanguages()
		{
			_loadedLanguages.Clear();
			_parentLanguages.Clear();
		}

		/// <summary>
		/// A key with no parent gets EN, and a warning is logged on every such lookup.
		/// </summary>
		public string GetParent(string languageKey)
		{
			if(_parentLanguages.ContainsKey(languageKey))
			{
				return (_parentLanguages[languageKey]);
			}
			else
			{
				Utils.LogWarning("This language parent was not been added : " + languageKey + ". Using EN by default.");
				return DEFAULT_LANGUAGE_KEY;
			}
		}

		/// <summary>
		/// Add a new text string from language
		/// </summary>
		/// <param name="languageKey">The current language</param>
		/// <param name="textKey">Text key</param>
		/// <param name="text">Text value</param>
		/// <returns>The generated text</returns>
		public StringData Set(string languageKey, string textKey, string text)
		{
			// An existing entry is changed in place, so anyone holding the returned StringData
			// sees the new text. An unknown language key throws KeyNotFoundException.
			DictionaryData data = new DictionaryData();
			try
			{
				data = _loadedLanguages[languageKey].texts;
				if (data.ContainsKey(textKey))
				{
					StringData result =  data[textKey] as StringData;
					result.Value = text;
					return result;
				}
				else
				{
					return data.Add(textKey, text);
				}
			}
			catch (KeyNotFoundException e)
			{
				throw new KeyNotFoundException("This language has not been added : " + languageKey, e);
			}
		}

		/// <summary>
		/// Get the text from the current language as string.
		/// </summary>
		/// <returns>The text string.</returns>
		/// <param name="textKey">Text key.</param>
		public string GetString(string textKey)
		{
			return GetString(CurrentLanguage, textKey);
		}

		/// <summary>
		/// Get the text from a specificied language as string.
		/// </summary>
		/// <returns>The text string.</returns>
		/// <param name="languageKey">Language key.</param>
		/// <param name="textKey">Text key.</param>
		public string GetString(string languageKey, string textKey)
		{
			return GetStringData(languageKey, textKey, true).Value;
		}

		/// <summary>
		/// Gets the text from a specificied language as a text ObsLocalizedString.
		/// </summary>
		/// <returns>The text ObsLocalizedString.</returns>
		/// <param name="languageKey">Language key.</param>
		/// <param name="textKey">Text key.</param>
		StringData GetStringData(string languageKey, string textKey, bool logError)
		{

			// Walks the parent chain. For example, with FR-CA to FR to EN and a text present only
			// in EN, FR-CA and FR are tried before EN answers. Parent links must not loop between
			// different keys; only a key that is its own parent is stopped.
			try
			{
				string languageParentKey = GetParent(languageKey);
				//If this language does not exist, use its parent
				if(!_loadedLanguages.ContainsKey(languageKey))
				{
					// EN has no parent, so GetParent returns EN itself; a missing EN ends the
					// chain here instead of recursing.
					if(languageParentKey == languageKey)
					{
						throw new KeyNotFoundException("The Default Language has not been added : " + languageKey);
					}

					//No data found from this language, search into English by default
					return GetStringData(languageParentKey, textKey, logError);
				}

				Language language = _loadedLanguages[languageKey];
				StringData value = null;
				if(language.texts.ContainsKey(textKey))
				{
                    //found key, we are done
                    value = language.texts[textKey] as StringData;
                }
				if(value != null && !string.IsNullOrEmpty(value.Value))
				{
					return value;
				}
				else if(!string.IsNullOrEmpty(languageParentKey) && languageParentKey != languageKey)
				{
					//Key not found using this language, trying parent
					return GetStringData(languageParentKey, textKey, logError);
				}
				else
				{
					// When the chain ends without a non-empty text, an empty StringData is
					// returned rather than null, so callers can read Value directly.
					if(logError)
                    {
						Debug.LogError("Cannot find key " + textKey + " in language " + languageKey);
                    }
					return new StringData();
				}
			}
			catch (KeyNotFoundException e)
			{
				// Every recursion level wraps the exception again, so the outermost message names
				// the language that was asked for first.
				throw new KeyNotFoundException("This language has not been added : " + languageKey, e);
			}
		}

		/// <summary>
		/// Get the text from the current language as a text ObsLocalizedString.
		/// </summary>
		/// <returns>The text ObsLocalizedString.</returns>
		/// <param name="textKey">Text key.</param>
		public StringData GetStringData(string textKey)
		{
			return GetStringData(CurrentLanguage, textKey, true);
		}

		/// <summary>
		/// Looks up without logging an error. It returns false for a text that is missing or empty.
		/// </summary>
		public bool TryGetString(string textKey, out string result)
		{
			StringData value = GetStringData(CurrentLanguage, textKey, false);

			if(!string.IsNullOrEmpty(value.Value))
			{
				result = value.Value;
				return true;
			}
			else
			{
				result = null;
				return false;
			}
		}

		/// <summary>
		/// Delete the text from the specified language.
		/// </summary>
		/// <param name="languageKey">Language key.</param>
		/// <param name="textKey">Text key.</param>
		public void Delete(string languageKey, string textKey)
		{
			DictionaryData data = new DictionaryData();
			try
			{
				// An unknown language key throws KeyNotFoundException that names the key.
				_loadedLanguages[languageKey].texts.Remove(textKey);
			}
			catch (KeyNotFoundException e)
			{
				throw new KeyNotFoundException("This language has not been added : " + languageKey, e);
			}
		}


		/// <summary>
		/// Delete the text from the current language.
		/// </summary>
		/// <param name="textKey">Text key.</param>
		public void Delete(string textKey)
		{
			Delete(CurrentLanguage, textKey);
		}
		
		/// <summary>
		/// Sets the current language.
		/// </summary>
		/// <param name="languageKey">Language key.</param>
		public void SetCurrentLanguage(string languageKey)
		{
			// An unknown key is ignored without a warning, and the current language stays as it
			// was.
			if(_loadedLanguages.ContainsKey(languageKey))
			{
				CurrentLanguage = languageKey;
			}
		}

		/// <summary>
		/// (Editor only) Creates an empty language file. Can be used to create new ones in the static data module in editor.
		/// </summary>
		public static DictionaryData CreateData(string languageKey)
		{
			return new DictionaryData
			{
				{"Language", languageKey}
			};
		}

		public bool TryGetLanguage(string languageKey, out DictionaryData texts)
		{
			Language result;

			if(_loadedLanguages.TryGetValue(languageKey, out result))
			{
				texts = result.texts;
				return true;
			}
			else
			{
				texts = null;
				return false;
			}
		}

		/// <summary>
		/// Returns the available languages keys (for example EN). You can pass these keys for get the names ('SetCurrentLanguage').
		/// </summary>
		/// <returns>List of the keys.</returns>
		public List<string> GetAvailableLanguages()
		{
			return new List<string>(_loadedLanguages.Keys); 
		}

		public bool HasLanguage(string languageKey)
		{
			return _loadedLanguages.ContainsKey(languageKey);
		}

		/// <summary>
		/// Returns the available languages names (for example English). You can pass these names for get the keys ('SetCurrentLanguage').
		/// </summary>
		/// <returns>List of the names.</returns>
		public List<string> GetAvailableLanguagesNames()
		{
			// Enumerates in the same order as GetAvailableLanguages;
			// LocalizationManager.GetLanguages relies on this to pair keys with names by index.
			List<string> results = new List<string>();
			foreach(KeyValuePair<string, Language> language in _loadedLanguages)
			{
				results.Add(language.Value.name);
			}
			return results;
		}
		
	}
	
	
}
