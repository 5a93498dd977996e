/*
 * Character data holding an ID, a name, per-context entries bound to an observable dictionary, an
 * avatar and preview overrides.
 */
using System.Collections.Generic;
using SYDENOR.VTS.Catalog;

namespace SYDENOR.VTS
{
	public class Character : DataObject
	{
		public StringData ID { get; private set; }
		public StringData Name { get; private set; }
		public ObservableDictionary<ContextCharacter> ContextCharacters { get; private set; } = new ObservableDictionary<ContextCharacter>();
		public StringData AvatarID { get; private set; }
		public StringData PreviewOverride { get; private set; }
		public BoolData PreviewColorOverride { get; private set; }
		public StringData PreviewColor { get; private set; }
		public bool IsPlayer { get; set; }

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			// Some AGC don't have an ID but a key equal to the ID
			// In this case, we remove the "bug" key to avoid a compatibility issue
			if (Data.TryGetDictionary("c", out var cData) && cData.Count > 0 &&
				Data.TryGetDictionary("ContextCharacters", out var ccData) && ccData.Count == 0)
			{
				Data.Remove("ID");
				Data.Remove("ContextCharacters");
				Data.Remove("Name");
			}

			ID = Data.GetOrCreate("ID", "id", string.Empty);
			Name = Data.GetOrCreate("Name", "n", string.Empty);
			BindUtils.Bind(Data.GetOrCreateDictionary("ContextCharacters", "c"), ContextCharacters);
			AvatarID = Data.GetOrCreate("AvatarID", string.Empty);
			PreviewOverride = Data.GetOrCreate("PreviewOverride", "");
			PreviewColorOverride = Data.GetOrCreate("PreviewColorOverride", false);
			PreviewColor = Data.GetOrCreate("PreviewColor", "#ffffff00");
			// A character without an ID gets ch_ followed by 16 random characters, so a character
			// always has an ID once created.
			if (ID.IsNullOrEmpty)
				ID.Value = "ch_" + StringUtils.RandomString(16);
		}

		/// <summary>
		/// Copies the avatar stored on the given context's entry only when no avatar is set and
		/// that entry has a non-empty old avatar ID; otherwise nothing changes.
		/// </summary>
		public void GetAvatarFromContext(string contextID)
		{
			if (AvatarID.IsNullOrEmpty && ContextCharacters.Count > 0 && ContextCharacters.TryGetValue(contextID, out var contextCharacter) && !string.IsNullOrEmpty(contextCharacter.OldAvatarID))
			{
				AvatarID.Value = contextCharacter.OldAvatarID;
			}
		}
		
		public bool HasMissingAvatar()
		{
			// True whenever the catalog has no asset under the current avatar ID, and that
			// includes an empty ID.
			return !CatalogManager.Instance.Assets.ContainsKey(AvatarID.Value);
		}
		
		public CAvatar GetCAvatar()
		{
			return CatalogManager.GetAssetByID<CAvatar>(AvatarID.Value);
		}

		public bool HasPreviewOverride()
		{
			return PreviewOverride.HasValue;
		}
	}
}
