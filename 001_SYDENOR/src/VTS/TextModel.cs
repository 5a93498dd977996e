/*
 * Holds one piece of text in several languages inside the object's backing data, where each
 * language key in Texts maps to a dictionary with a "Text" entry and an optional "Reformulation"
 * entry. The getters rewrite a bare StringData found under a language key into that dictionary
 * form in place. They can also create missing entries, or follow VTSLanguages parent keys when a
 * language has no text. Speech output prefers the reformulation over the text. ID and Texts are
 * bound in Create, so the accessors need it to have run first.
 */
using SYDENOR.VTS;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS
{
    public class TextModel : DataObject
    {
        const string TEXT_KEY = "Text";
        const string REFORMULATION_KEY = "Reformulation";

        public StringData ID { get; private set; }
        public DictionaryData Texts { get; private set; }

        public bool IsVariable { get; set; }
        public bool HasValue => this.GetText(true).HasValue;

        public TextModel(AbstractData data = null) => Create(data);

        /// <summary>
        /// Fetches or creates "ID" and "Texts" in Data, and gives an empty ID a fresh value, so
        /// every bound model ends up with a non-empty ID.
        /// </summary>
        protected override void Create(bool isNew)
        {
            ID = Data.GetOrCreate("ID", string.Empty);
            Texts = Data.GetOrCreateDictionary("Texts");

            if (ID.IsNullOrEmpty)
                GenerateUniqueID();
        }

        /// <summary>
        /// A copied model would otherwise carry its source's ID, so a new one is drawn.
        /// </summary>
        public void OnCopy()
        {
            GenerateUniqueID();
        }

        public void GenerateUniqueID()
        {
            // The ID is "tm_" followed by 16 random characters, 19 characters in all.
            ID.Value = "tm_" + StringUtils.RandomString(16);
        }

        /// <summary>
        /// Builds one language entry. "Text" holds the source's value, or an empty string when
        /// source is null. When reformulation is true, "Reformulation" is a separate StringData
        /// with the same starting value, so editing one leaves the other unchanged.
        /// </summary>
        public static DictionaryData CreateValue(StringData source = null, bool reformulation = false)
        {
            DictionaryData result = new DictionaryData();

            string value = source != null ? source.Value : string.Empty;
            
            StringData text = new StringData(value);
            result.Add(TEXT_KEY, text);

            if(reformulation)
            {
                text = new StringData(value);
                result.Add(REFORMULATION_KEY, text);
            }
            return result;
        }

        public StringData GetText(string languageKey, bool createIfNotExists = true)
        {
            return GetText(languageKey, createIfNotExists, false);
        }

        /// <summary>
        /// A missing language is created empty when createIfNotExists is true, or resolved through
        /// its parent key when useParentLanguage is true, or else gives null. If the missing key
        /// has no parent, control falls to the final branch, which returns null.
        /// </summary>
        public StringData GetText(string languageKey, bool createIfNotExists, bool useParentLanguage)
        {
            if (!Texts.TryGetValue(languageKey, out AbstractData textData))
            {
                if (createIfNotExists)
                {
                    DictionaryData value = CreateValue();
                    Texts.Add(languageKey, value);
                    return value.TryGet<StringData>(TEXT_KEY);
                }
                else if(useParentLanguage)
                {
                    string parentKey = VTSLanguages.GetParentKey(languageKey);
                    if (!string.IsNullOrEmpty(parentKey))
                    {
                        return GetText(parentKey, createIfNotExists, useParentLanguage);
                    }
                }
                else
                {
                    return null;
                }
            }

            if (textData is DictionaryData dictionary)
            {
                StringData result = dictionary.TryGet<StringData>(TEXT_KEY);
                // With fallback on, a missing or empty text here defers to the parent language. If
                // the chain runs out of parents, this language's own possibly empty result is
                // returned.
                if (useParentLanguage)
                {
                    if (result == null || string.IsNullOrEmpty(result.Value))
                    {
                        string parentKey = VTSLanguages.GetParentKey(languageKey);
                        if (!string.IsNullOrEmpty(parentKey))
                        {
                            return GetText(parentKey, createIfNotExists, useParentLanguage);
                        }
                    }
                }
                return result;
            }
            else if (textData is StringData || createIfNotExists)
            {
                DictionaryData value = CreateValue(textData as StringData);
                Texts.Remove(languageKey);
                Texts.Add(languageKey, value);
                return value.TryGet<StringData>(TEXT_KEY);
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// The reformulation counterpart of GetText, with no parent fallback. createText adds a
        /// missing language with both entries, and createReformulation adds the entry to an
        /// existing dictionary.
        /// </summary>
        public StringData GetReformulation(string languageKey, bool createText = false, bool createReformulation = false)
        {
            if (!Texts.TryGetValue(languageKey, out AbstractData textData))
            {
                if (createText)
                {
                    DictionaryData value = CreateValue(null, true);
                    Texts.Add(languageKey, value);
                    return value.TryGet<StringData>(REFORMULATION_KEY);
                }
                else
                {
                    return null;
                }
            }

            if (textData is DictionaryData dictionary)
            {
                if (dictionary.TryGetString(REFORMULATION_KEY, out var reformulation))
                    return reformulation;

                if (createReformulation)
                {
                    // The new reformulation starts as a clone of the current text, so it begins
                    // equal to it but is independent.
                    dictionary.Add(REFORMULATION_KEY, dictionary.TryGet<StringData>(TEXT_KEY).Clone());
                    return dictionary.TryGet<StringData>(REFORMULATION_KEY);
                }

                return null;
            }
            else if (textData is StringData || createText)
            {
                DictionaryData value = CreateValue(textData as StringData, true);
                Texts.Remove(languageKey);
                Texts.Add(languageKey, value);
                return value.TryGet<StringData>(REFORMULATION_KEY);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the reformulation if present, else the text, else an empty string, and null only
        /// when the language key is absent. A plain StringData is converted to the dictionary form
        /// as a side effect.
        /// </summary>
        public string GetSpeech(string languageKey)
        {
            if (!Texts.TryGetValue(languageKey, out AbstractData textData))
            {
                return null;
            }

            if (textData is DictionaryData dictionary)
            {
                var reformulation = dictionary.TryGet<StringData>(REFORMULATION_KEY);
                if (reformulation != null)
                    return reformulation.Value;

                reformulation = dictionary.TryGet<StringData>(TEXT_KEY);
                if (reformulation != null)
                    return reformulation.Value;

                return string.Empty;
            }
            else if (textData is StringData)
            {
                DictionaryData value = CreateValue(textData as StringData);
                Texts.Remove(languageKey);
                Texts.Add(languageKey, value);
                return value.TryGet<StringData>(TEXT_KEY).Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Lazily yields each language's "Text" from dictionary-form entries only. Plain StringData
        /// entries are skipped and not converted.
        /// </summary>
        public IEnumerable<StringData> GetTextsInAllLanguages()
        {
            foreach (var text in Texts)
            {
                if (text.Value is DictionaryData dictionary)
                {
                    if(dictionary.TryGetString(TEXT_KEY, out var value))
                        yield return value;
                }
            }
        }

        /// <summary>
        /// Returns false when the language is missing or not in dictionary form, otherwise the
        /// result of removing the key.
        /// </summary>
        public bool RemoveReformulation(string languageKey)
        {
            if(Texts.TryGetDictionary(languageKey, out var dictionary))
            {
                return dictionary.Remove(REFORMULATION_KEY);
            }
            return false;
        }

        public bool HasReformulation(string languageKey)
        {
            DictionaryData dictionary = Texts.TryGet<DictionaryData>(languageKey);
            return dictionary != null && dictionary.HasData<StringData>(REFORMULATION_KEY);
        }

        /// <summary>
        /// The cast throws if the entry under key is a plain StringData rather than a dictionary. A
        /// dictionary with no "Text" is left unchanged.
        /// </summary>
        public void SetText(string key, string text)
        {
            var values = (DictionaryData)Texts[key];
            StringData stringData = values.TryGet<StringData>(TEXT_KEY);
            if (stringData != null)
                stringData.Value = text;
        }

        /// <summary>
        /// Draws a new ID and blanks every text and reformulation, but keeps the language keys. The
        /// cast requires every entry to already be in dictionary form.
        /// </summary>
        public void Reset()
        {
            GenerateUniqueID();

            foreach (var item in Texts)
            {
                DictionaryData values = (DictionaryData)item.Value;
                ResetValues(values, TEXT_KEY, string.Empty);
                ResetValues(values, REFORMULATION_KEY, string.Empty);
            }
        }

        void ResetValues(DictionaryData values, string key, string newValue)
        {
            StringData stringData = values.TryGet<StringData>(key);
            if (stringData != null)
                stringData.Value = newValue;
        }

        /// <summary>
        /// Collects the languages whose "Text" is non-empty. For example, an entry holding only an
        /// empty text and a reformulation is not counted.
        /// </summary>
        public List<string> GetKeys()
        {
            List<string> result = new List<string>();
            foreach (var value in Texts)
            {
                if(value.Value is DictionaryData dictionary)
                {
                    StringData text = dictionary.TryGet<StringData>(TEXT_KEY);
                    if (text != null && !string.IsNullOrEmpty(text.Value))
                        result.AddIfNew(value.Key);
                }
            }

            return result;
        }

        /// <summary>
        /// True when no language has a non-empty text, including when Texts is empty.
        /// </summary>
        public bool IsEmptyForAllLanguages()
        {
            return GetKeys().Count == 0;
        }

        public static TextModel GetOrCreateTextModel(DictionaryData dictionary, string key, bool isVariable = true)
        {
            return CreateTextModel(dictionary.GetOrCreateDictionary(key), isVariable);
        }

        public static TextModel GetOrCreateTextModel(DictionaryData dictionary, string key, string oldKey, bool isVariable = true)
        {
            return CreateTextModel(dictionary.GetOrCreateDictionary(key, oldKey), isVariable);
        }

        /// <summary>
        /// Binds a new model to the given dictionary, so the model reads and writes that
        /// dictionary's "ID" and "Texts" directly.
        /// </summary>
        public static TextModel CreateTextModel(DictionaryData data, bool isVariable = true)
        {
            TextModel tm = new TextModel();
            tm.Create(data);
            tm.IsVariable = isVariable;
            return tm;
        }

        /// <summary>
        /// Only the language texts are copied, and this model keeps its own ID.
        /// </summary>
        public void CopyFrom(TextModel other)
        {
            Texts.CopyFrom(other.Texts);
        }

        public override string ToString()
        {
            return this.GetText(true).Value;
        }

        public void Set(string text)
        {
            this.GetText(true).Value = text;
        }
    }
}
