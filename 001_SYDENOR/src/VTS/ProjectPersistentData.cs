/*
 * Stores per-project badge IDs in the ProjectsPersistentData2 directory; each method that changes
 * the list saves at once.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS
{
	public class ProjectPersistentData : VTSAbstractPersistentDataObject
	{
		DictionaryData _persistentData;

		const string FILE_DIRECTORY = "ProjectsPersistentData2";
		public ListData ActiveBadges { get; private set; }

		public ProjectPersistentData(string PlayerProjectID) : base(FILE_DIRECTORY, PlayerProjectID)
		{
			
		}

		protected override void Create(bool isNew)
		{
			_persistentData = Data;
			ActiveBadges = Data.GetOrCreateList("BadgeIds");
		}

		public static void ClearPreviousData()
		{
			ClearPreviousData(FILE_DIRECTORY);
		}

		public bool AddBadgeIfNew(StringData badgeId)
		{
			if (!ContainBadge(badgeId))
			{
				// A clone is stored so the caller's data object is not shared with the list;
				// badges are compared by Value, not by reference.
				ActiveBadges.Add(badgeId.Clone());
				Save();
				return true;
			}
			return false;
		}
		public void RemoveBadge(StringData badgeId)
		{
			if (ContainBadge(badgeId))
			{
				// Removes only the first entry with a matching Value.
				ActiveBadges.Remove(ActiveBadges.Find(b => (b as StringData).Value == badgeId.Value));
				Save();
			}
		}

		public void AddRangeBadgeIfNew(ListData list)
		{
			bool saveNeeded = false;
			// Saves once after the loop, and only if some badge was new.
			foreach (StringData badge in list)
			{
				if (!ContainBadge(badge))
				{
					ActiveBadges.Add(badge.Clone());
					saveNeeded = true;
				}
			}

			if (saveNeeded)
				Save();
		}

		public void ClearBadges()
		{
			ActiveBadges.Clear();
			Save();
		}

		public bool ContainBadge(StringData badgeId)
		{
			foreach (var badge in ActiveBadges)
				if ((badge as StringData).Value == badgeId.Value)
					return true;
			return false;
		}
	}
}
