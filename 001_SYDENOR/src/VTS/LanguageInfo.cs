/*
 * Describes one language entry: its codes, names and availability flags, plus a display name built
 * from the name and region.
 */
namespace SYDENOR.VTS
{
	public class LanguageInfo
	{
		public string Name { get; private set; }
		public string Region { get; private set; }

		public string DisplayName { get; set; }

		public string CountryCode { get; private set; }

		public string LowerCountryCode
		{
			get
			{
				return CountryCode.ToLower();
			}
		}

		public string ParentCountryCode { get; private set; }
		public string LanguageCode { get; private set; }
		public bool AvailableForInterface { get; private set; }

		public bool PlayerInterfaceOnly { get; private set; }

		public string VoiceSample { get; set; }

		public bool IsRoot { get; private set; }

		public LanguageInfo(string countryCode, string parentCountryCode, string languageCode, string name, string region, bool availableForInterface, bool playerOnly)
		{
			CountryCode = countryCode;
			// A code without a hyphen counts as a root language, e.g. "fr" is root and "fr-CA" is
			// not.
			IsRoot = !CountryCode.Contains("-");
			ParentCountryCode = parentCountryCode;
			LanguageCode = languageCode;
			Name = name;
			Region = region; 
			AvailableForInterface = availableForInterface;
			PlayerInterfaceOnly = playerOnly; 
		}

		public void UpdateDisplayName(bool single)
		{
			DisplayName = Name;
			// With several variants listed, the region is appended, e.g. "English" with region
			// "US" becomes "English (US)"; region "UK" is never appended.
			if (!single && Region != "UK")
				DisplayName += $" ({Region})";
		}
	}
}
