/*
 * Wraps one asset entry from the online catalog list, which CAssetInfo.SetInfos<T> reads. Create
 * binds each property to its JSON key; several keys differ from the property names, such as "Id",
 * "Category_key", "media_count", "avatars_count" and "Filters". PromoEnd stays a raw string and is
 * converted to DateTime through Utils.WebDateTimeToDateTime each time it is read. The packed
 * "version" value is turned into a dotted MinVTSVersion string by GetDisplayableVersion.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace SYDENOR.VTS.Catalog
{
	public class CAssetListInfo : DataObject
	{
		public StringData ObjectId { get; private set; }

		public StringData Name { get; private set; }

		public IntData Type { get; private set; }

		public StringData Category { get; private set; }

		public IntData Price { get; private set; }

		public BoolData IsNew { get; private set; }

		public IntData Priority { get; private set; }

		public IntData MediaCount { get; private set; }

		public IntData AvatarCount { get; private set; }

		public IntData PromoValue { get; private set; }

		/// <summary>
		/// The conversion runs on every read, so callers that need the value repeatedly should keep
		/// the result.
		/// </summary>
		public DateTime PromoEnd
		{
			get
			{
				return Utils.WebDateTimeToDateTime(this._promoEnd.Value);
			}
		}

		public BoolData Private { get; private set; }

		public BoolData IsCartoon { get; private set; }

		public HashSet<int> Tags { get; private set; }

		public string MinVTSVersion { get; private set; }

		public StringData MinVariant { get; private set; }

		public BoolData VRCompatible { get; private set; }

		public StringData Subtitle { get; private set; }

		public StringData Description { get; private set; }

		public StringData Filename { get; private set; }

		public List<string> Previews { get; private set; }

		public List<string> Audios { get; private set; }

		public DictionaryData Metas { get; private set; }

		public string NameForSort { get; set; }

		protected override void Create(bool isNew)
		{
			this.ObjectId = this.Data.GetOrCreate("Id", string.Empty);
			this.Name = this.Data.GetOrCreate("Name", string.Empty);
			this.Type = this.Data.GetOrCreate("Type", 0);
			this.Category = this.Data.GetOrCreate("Category_key", "");
			this.Price = this.Data.GetOrCreate("Price", 0);
			this.IsNew = this.Data.GetOrCreate("IsNew", false);
			this.Priority = this.Data.GetOrCreate("Priority", 0);
			this.MediaCount = this.Data.GetOrCreate("media_count", 0);
			this.AvatarCount = this.Data.GetOrCreate("avatars_count", 0);
			this.PromoValue = this.Data.GetOrCreate("PromoValue", 0);
			this._promoEnd = this.Data.GetOrCreate("PromoEnd", "0");
			this.Private = this.Data.GetOrCreate("Private", false);
			this.IsCartoon = this.Data.GetOrCreate("IsCartoon", false);
			// Filter ids go into a set, so a duplicate id in "Filters" is stored once.
			this.Tags = new HashSet<int>();
			foreach (IntData intData in this.Data.GetOrCreateList("Filters"))
			{
				this.Tags.Add(intData.Value);
			}
			// MinVTSVersion stays null when there is no usable "version" value or
			// GetDisplayableVersion rejects it.
			StringData stringData = this.Data.GetOrCreate("version", string.Empty);
			if (stringData != null && stringData.HasValue)
			{
				this.MinVTSVersion = this.GetDisplayableVersion(stringData.Value);
			}
			this.MinVariant = this.Data.GetOrCreate("MinVariant", string.Empty);
			this.VRCompatible = this.Data.GetOrCreate("VRCompatible", false);
			this.Subtitle = this.Data.GetOrCreate("Subtitle", string.Empty);
			this.Description = this.Data.GetOrCreate("Description", string.Empty);
			this.Filename = this.Data.GetOrCreate("Filename", string.Empty);
			this.Previews = this.Data.GetOrCreateList("Previews").ToStringList();
			this.Audios = this.Data.GetOrCreateList("Audios").ToStringList();
			this.Metas = this.Data.GetOrCreateDictionary("Metas");
		}

		/// <summary>
		/// Expects exactly nine digits: two for major, three for minor and four for patch. Example:
		/// "010020005" becomes "1.2.5", because the leading zeros vanish on parsing. Any other
		/// length or a non-numeric part gives null.
		/// </summary>
		private string GetDisplayableVersion(string version)
		{
			if (version.Length != 9)
			{
				return null;
			}
			int major;
			int minor;
			int patch;
			if (int.TryParse(version.Substring(0, 2), out major) && int.TryParse(version.Substring(2, 3), out minor) && int.TryParse(version.Substring(5, 4), out patch))
			{
				return major.ToString() + "." + minor.ToString() + "." + patch.ToString();
			}
			return null;
		}

		private StringData _promoEnd;
	}
}
