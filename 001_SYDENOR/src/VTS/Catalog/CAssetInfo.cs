/*
 * Describes one catalog asset for display and download checks. The asset can be built from a local
 * CAsset, and two SetInfos overloads then fill it from online data. The CAssetCheckInfo overload
 * sets the release key, size and online version, and recomputes NeedUpdate. The CAssetListInfo
 * overload sets price, promo, type, gender or scenery kind, and the display name. Every raw name
 * goes through SetDisplayedTexts, which splits it into name and variationName. Once list info is
 * applied, IsOnlineSetted stops RefreshName from replacing the catalog name with the local one.
 */
using System;
using System.Collections.Generic;
using SYDENOR.VTS.Avatars;
using SimpleJSON;
using UnityEngine;

namespace SYDENOR.VTS.Catalog
{
	public class CAssetInfo
	{
		public enum EType
		{
			Other,
			Avatar,
			Scenery,
			StackGraph,
			StackImage,
			StackSound,
			StackConception,
			AssetBundle
		}

		/// <summary>
		/// Local assets below this version are flagged as needing an update.
		/// </summary>
		public const string MIN_CATALOG_ITEM_VERSION = "2.0.0";

		public string ID { get; private set; }

		public CAssetInfo.EType Type { get; set; }

		public EGender Gender { get; private set; }

		public bool IsCartoon { get; private set; }

		public ESceneryType SceneryType { get; private set; }

		public int AvatarCount { get; private set; }

		public int MediaCount { get; private set; }

		public int POICount { get; private set; }

		public int Price { get; private set; }

		public float AssetSize { get; private set; }

		public bool IsReleaseKeyExpired
		{
			get
			{
				// _releaseKeyExpiration starts at DateTime(0), so this stays true until
				// SetInfos(CAssetCheckInfo) pushes it 30 minutes ahead.
				return DateTime.Now > this._releaseKeyExpiration;
			}
		}

		public bool IsPromo
		{
			get
			{
				// Needs more than one second left, so a promo ending within the next second
				// already counts as over.
				return this.PromoValue > 0 && DateTime.Now.AddSeconds(1.0) < this.PromoExpiration;
			}
		}

		public int PromoValue { get; private set; }

		public int PromoPrice
		{
			get
			{
				// Rounds down; for example, Price 999 with PromoValue 33 gives floor(999 * 0.67) =
				// 669.
				return Mathf.FloorToInt(this.Price * (1f - (float)this.PromoValue / 100f));
			}
		}

		public DateTime PromoExpiration { get; private set; }

		public double PromoRemainingTime
		{
			get
			{
				// Negative once the promo has ended. It is hugely negative if PromoExpiration was
				// never set, because the property then keeps its default DateTime.
				return (this.PromoExpiration - DateTime.Now).TotalSeconds;
			}
		}

		public bool IsNew { get; private set; }

		public int Priority { get; private set; }

		public bool IsOnlineSetted { get; private set; }

		public bool IsExclusive { get; private set; }

		public string MinVTSVersion { get; private set; }

		public string MinVariant { get; private set; }

		public bool VRCompatible { get; private set; }

		public string Subtitle { get; private set; }

		public string Description { get; private set; }

		public string Filename { get; private set; }

		public List<string> Previews { get; set; }

		public List<string> Audios { get; set; }

		public DictionaryData Metas { get; set; }

		public SYDENOR.VTS.Download.DownloadElement DownloadElement { get; set; }

		/// <summary>
		/// Starting each event with an empty delegate lets TriggerStateChanged and SetInfos raise
		/// it with no subscribers attached.
		/// </summary>
		public event Action OnStateChanged = delegate()
		{
		};

		public event Action OnInfoSetted = delegate()
		{
		};

		/// <summary>
		/// Type starts as Other, which lets SetInfos&lt;T&gt; infer it later.
		/// </summary>
		public CAssetInfo(string id)
		{
			this.ID = id;
			this.Images = new List<string>();
		}

		/// <summary>
		/// Type comes from the runtime class of source. Assets that are neither CAvatar nor
		/// CScenery keep Type Other and the default gender and scenery values.
		/// </summary>
		public CAssetInfo(CAsset source) : this(source.ID.Value)
		{
			this.Version = source.ItemVersion.Value;
			CAvatar cavatar = source as CAvatar;
			if (cavatar != null)
			{
				this.Type = CAssetInfo.EType.Avatar;
				this.Gender = cavatar.Gender;
				this.BaseModel = cavatar.BaseModel;
				this.IsCartoon = cavatar.IsCartoon;
			}
			else
			{
				CScenery cscenery = source as CScenery;
				if (cscenery != null)
				{
					this.Type = CAssetInfo.EType.Scenery;
					this.SceneryType = cscenery.Config.Type.Value;
				}
			}
			// The name is split once the type is known, as avatars and sceneries split it their own
			// way.
			this.RefreshName(source);
			// The item is built from a local asset, so it is marked downloaded; IsComplete still
			// depends on every file being present.
			this.IsDownloaded = true;
			this.IsComplete = source.AllFilesExists();
			this.NeedUpdate = (Utils.CompareVersion(this.Version, MIN_CATALOG_ITEM_VERSION) < 0);
			this.TriggerStateChanged();
		}

		public void RefreshName()
		{
			// Looks the asset up by ID; if nothing is found, the private overload leaves the name
			// unchanged.
			CAsset assetByID = CatalogManager.GetAssetByID(this.ID);
			this.RefreshName(assetByID);
		}

		private void RefreshName(CAsset source)
		{
			// Once online list info has been applied, the catalog name wins over the local asset's
			// name.
			if (source == null || this.IsOnlineSetted)
			{
				return;
			}
			this.name = source.Name.GetAppText(true).Value;
			if (string.IsNullOrEmpty(this.name))
			{
				// Falls back to the folder name when the app text is empty.
				this.name = source.GetFolderName();
			}
			this.SetDisplayedTexts(this.name);
		}

		public void SetInfos(CAssetCheckInfo info)
		{
			// Data for another id is logged and ignored, so nothing on this item changes.
			if (info.ObjectId.Value != this.ID)
			{
				Utils.LogWarning("Try to assign a CAssetCheckInfo to its wrong CAssetInfo ! " + this.ID + " != " + info.ObjectId.Value);
				return;
			}
			this.ReleaseKey = info.ReleaseKey.Value;
			this._releaseKeyExpiration = DateTime.Now.AddMinutes(30.0);
			this.AssetSize = info.AssetSize.Value;
			this.OnlineVersion = info.Version.Value;
			// NeedUpdate now compares the local version with the online one instead of
			// MIN_CATALOG_ITEM_VERSION. OnStateChanged fires only when the flag flips, so repeated
			// checks with the same result stay silent.
			bool needUpdate = Utils.CompareVersion(this.Version, this.OnlineVersion) < 0;
			bool needUpdateChanged = needUpdate != this.NeedUpdate;
			this.NeedUpdate = needUpdate;
			if (needUpdateChanged)
			{
				this.TriggerStateChanged();
			}
		}

		public void SetInfos<T>(CAssetListInfo info) where T : CAsset
		{
			if (info.ObjectId.Value != this.ID)
			{
				Utils.LogWarning("Try to assign a CAssetListInfo to its wrong CAssetInfo ! " + this.ID + " != " + info.ObjectId.Value);
				return;
			}
			this.nameForSort = info.NameForSort;
			this.Price = info.Price.Value;
			this.PromoValue = info.PromoValue.Value;
			// With no promo, the earlier PromoExpiration is kept, but IsPromo stays false because
			// it also requires PromoValue > 0.
			if (this.PromoValue > 0)
			{
				this.PromoExpiration = info.PromoEnd;
			}
			this.IsNew = info.IsNew.Value;
			// The type is only inferred when it is still unknown, so a type taken from a local
			// asset is never overwritten. For a T other than CAvatar or CScenery, it stays Other.
			if (this.Type == CAssetInfo.EType.Other)
			{
				if (typeof(T) == typeof(CAvatar))
				{
					this.Type = CAssetInfo.EType.Avatar;
					string category = info.Category.Value;
					if (category != null)
					{
						// Other categories leave BaseModel unchanged, by default V2018.
						if (category == "char3gen")
						{
							this.BaseModel = EBaseModel.V2018;
						}
						else if (category == "char2gen")
						{
							this.BaseModel = EBaseModel.V2016;
						}
					}
					// Type 1 means Man and 2 means Woman; any other value keeps the current
					// Gender.
					int avatarType = info.Type.Value;
					if (avatarType != 1)
					{
						if (avatarType == 2)
						{
							this.Gender = EGender.Woman;
						}
					}
					else
					{
						this.Gender = EGender.Man;
					}
				}
				else if (typeof(T) == typeof(CScenery))
				{
					this.Type = CAssetInfo.EType.Scenery;
					string category = info.Category.Value;
					// Any category other than these two is treated as 2D.
					if (category == "scen360")
					{
						this.SceneryType = ESceneryType.Scenery360;
					}
					else if (category == "scenVR")
					{
						this.SceneryType = ESceneryType.Scenery360VR;
					}
					else
					{
						this.SceneryType = ESceneryType.Scenery2D;
					}
				}
			}
			this.Priority = info.Priority.Value;
			this.IsCartoon = info.IsCartoon.Value;
			this.MediaCount = info.MediaCount.Value;
			this.AvatarCount = info.AvatarCount.Value;
			// Runs after Type is settled, because the split it applies depends on the type.
			this.SetDisplayedTexts(info.Name.Value);
			// Set after the name is applied, so later RefreshName calls leave this catalog name
			// alone.
			this.IsOnlineSetted = true;
			this.IsExclusive = info.Private.Value;
			this.Tags = info.Tags;
			this.OnInfoSetted();
		}

		/// <summary>
		/// Example: "[Beta]Anna_Red" first gives variationName "Beta" and name "Anna_Red", then the
		/// underscore split gives "Beta Red" and "Anna". A leading "[RELEASED]" tag is dropped.
		/// </summary>
		private void SetDisplayedTexts(string source)
		{
			this.name = source;
			this.variationName = "";
			if (this.name.StartsWith("["))
			{
				int closingBracketIndex = this.name.IndexOf(']');
				this.variationName = this.name.Substring(1, closingBracketIndex - 1);
				this.name = this.name.Substring(closingBracketIndex + 1);
			}
			if (this.variationName == "RELEASED")
			{
				this.variationName = "";
			}
			int underscoreIndex = this.name.LastIndexOf('_');
			// Only the last underscore splits the name; when one is found, the type-specific " - "
			// splitting is skipped.
			if (underscoreIndex != -1)
			{
				if (!string.IsNullOrEmpty(this.variationName))
				{
					this.variationName += " ";
				}
				this.variationName += this.name.Substring(underscoreIndex + 1);
				this.name = this.name.Substring(0, underscoreIndex);
			}
			else
			{
				switch (this.Type)
				{
				case CAssetInfo.EType.Avatar:
					this.SetDisplayedTextsAvatars();
					break;
				case CAssetInfo.EType.Scenery:
					this.SetDisplayedTextsSceneries();
					break;
				}
			}
		}

		private void SetDisplayedTextsAvatars()
		{
			// Example: "Anna - Casual - Blue" adds "Blue" to variationName. The second cut then
			// keeps "Anna" and discards "Casual".
			int separatorIndex = this.name.LastIndexOf(" - ");
			if (separatorIndex != -1)
			{
				if (!string.IsNullOrEmpty(this.variationName))
				{
					this.variationName += " ";
				}
				this.variationName += this.name.Substring(separatorIndex + 3);
				this.name = this.name.Substring(0, separatorIndex);
			}
			separatorIndex = this.name.IndexOf(" - ");
			if (separatorIndex != -1)
			{
				this.name = this.name.Substring(0, separatorIndex);
			}
		}

		private void SetDisplayedTextsSceneries()
		{
			// The split is reversed from the avatar one. "Paris - Night" gives variationName
			// "Paris" and name "Night".
			int separatorIndex = this.name.LastIndexOf(" - ");
			if (separatorIndex != -1)
			{
				if (!string.IsNullOrEmpty(this.variationName))
				{
					this.variationName += " ";
				}
				this.variationName += this.name.Substring(0, separatorIndex);
				this.name = this.name.Substring(separatorIndex + 3);
			}
		}

		/// <summary>
		/// Marks the item exclusive with a price of 0.
		/// </summary>
		public void SetLockedItem()
		{
			this.IsExclusive = true;
			this.Price = 0;
		}

		public void TriggerStateChanged()
		{
			this.OnStateChanged();
		}

		public string GetSpecificDescription()
		{
			// Joins Subtitle and Description with one space, using whichever is non-empty, and
			// returns an empty string when both are empty.
			string text = string.Empty;
			if (!string.IsNullOrEmpty(this.Subtitle))
			{
				text = this.Subtitle;
			}
			if (!string.IsNullOrEmpty(this.Description))
			{
				if (text.Length > 0)
				{
					text += " ";
				}
				text += this.Description;
			}
			return text;
		}

		private const float RELEASEKEY_VALID_DURATION = 30f;

		public string name;

		public string variationName;

		public string nameForSort;

		public List<string> Images { get; set; }

		public bool IsDownloaded { get; set; }

		public bool IsComplete { get; set; }

		public bool NeedUpdate { get; set; }

		/// <summary>
		/// Stays "0.0.0" unless the item is built from a local CAsset.
		/// </summary>
		public string Version { get; set; } = "0.0.0";

		public EBaseModel BaseModel { get; private set; } = EBaseModel.V2018;


		public HashSet<int> Tags { get; private set; } = new HashSet<int>();


		public string OnlineVersion { get; private set; } = "0.0.0";


		public string ReleaseKey { get; private set; } = "";


		/// <summary>
		/// Time zero keeps the release key counted as expired until check info arrives.
		/// </summary>
		private DateTime _releaseKeyExpiration = new DateTime(0L);
	}
}
