/*
 * Loads the language table once from the LanguagesDefinition CSV resource and answers lookups by
 * language key: full info, root key, parent key, and whether the language can be used for the
 * interface. Init must run before any lookup, because AllLanguages is null until then. Later calls
 * to Init return at once.
 */
using System.Collections.Generic;

using SYDENOR.CSV;

namespace SYDENOR.VTS
{
    public class VTSLanguages
    {
        public static Dictionary<string, LanguageInfo> AllLanguages { get; private set; }
        public static List<LanguageInfo> AppLanguages { get; private set; }

        public static void Init()
        {
            if (AllLanguages != null)
                return;
            AllLanguages = new Dictionary<string, LanguageInfo>();
            AppLanguages = new List<LanguageInfo>();
            var languagesDefinition = UnityEngine.Resources.Load<UnityEngine.TextAsset>("LanguagesDefinition");
            string[][] parse = CSVParser.Parse(languagesDefinition.text);
            List<string> countryCodeList = new List<string>();
            //first line is header
            for (int i = 1; i < parse.Length; i++)
            {
                string[] fields = parse[i];
                if (fields.Length >= 7)
                {
                    LanguageInfo info = new LanguageInfo(fields[0], fields[1], fields[2], fields[3], fields[4], Utils.ToBool(fields[5]),
                        Utils.ToBool(fields[6]));
                    if (fields.Length > 7)
                        info.VoiceSample = fields[7];
                    // Dictionary.Add throws if two rows share a country code.
                    AllLanguages.Add(info.CountryCode, info);
                    countryCodeList.Add(info.CountryCode);
                    if (info.AvailableForInterface)
                    {
                        AppLanguages.Add(info);
                    }
                }
            }

            //define display names
            foreach (var pair in AllLanguages)
            {
                string rootKey = GetRootKey(pair.Key);
                // onlyOne is true when no other code starts with the same root. For example, with
                // "EN-US" and "EN-GB" both listed, each gets false, while a lone "DE" gets true.
                bool onlyOne = !countryCodeList.ContainsOne(k => k != pair.Key && k.StartsWith(rootKey));//check if there is another country key for this language root key
                pair.Value.UpdateDisplayName(onlyOne);
            }
        }

        public static bool IsValidAppLanguage(string languageKey)
        {
            LanguageInfo info;
            // True only when the key exists and the language is flagged as available for the
            // interface.
            return AllLanguages.TryGetValue(languageKey, out info) && info.AvailableForInterface;
        }

        public static LanguageInfo GetRoot(string languageKey)
        {
            // Returns null when the root key itself has no row in the table.
            return Get(GetRootKey(languageKey));
        }

        public static LanguageInfo Get(string languageKey)
        {
            LanguageInfo info;
            if (AllLanguages.TryGetValue(languageKey, out info))
                return info;
            return null;
        }

        public static bool TryGet(string languageKey, out LanguageInfo languageInfo)
        {
            return AllLanguages.TryGetValue(languageKey, out languageInfo);
        }

        public static string GetParentKey(string languageKey)
        {
            LanguageInfo info;
            if (AllLanguages.TryGetValue(languageKey, out info))
                return info.ParentCountryCode;
            return null;
        }

        public static string GetRootKey(string languageKey)
        {
            // Returns the text before the first '-'. For example, "EN-US" gives "EN", and a key
            // without '-' is returned whole.
            return languageKey.Split('-')[0];
        }

        public static bool IsRootKey(string languageKey)
        {
            return !languageKey.Contains("-");
        }
    }
}
