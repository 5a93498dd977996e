/*
 * Persistent singleton holding the default badge textures. The static lookup goes through
 * CreateFromPrefab and builds a name-to-texture dictionary on the first call. A name with no match
 * falls back to the single default badge.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Badges
{
	public class BadgesAssets : PersistentSingleton<BadgesAssets>
	{
		#region Datas

		[SerializeField]
		private Texture _defaultBadge;

		[SerializeField]
		private Texture[] _defaultBadges;

		private Dictionary<string, Texture> _defaultBadgeByName;
		#endregion

		#region Properties


		public Texture DefaultBadge => _defaultBadge;

		public Texture[] DefaultBadges => _defaultBadges;
		#endregion

		#region Public methods

		public static Texture GetDefaultBadgeImage(string name)
		{
			return CreateFromPrefab().InstanceGetDefaultBadgeImage(name);
		}

		#endregion

		#region Private methods

		private Texture InstanceGetDefaultBadgeImage(string name)
		{
			if (_defaultBadgeByName == null)
			{
				InitBadgesByName();
			}

			Texture tex;
			if (_defaultBadgeByName.TryGetValue(name, out tex))
			{
				return tex;
			}

			return _defaultBadge;
		}

		private void InitBadgesByName()
		{
			_defaultBadgeByName = new Dictionary<string, Texture>();
			foreach (var texture in _defaultBadges)
			{
				// Keys are texture names; two textures with the same name make Dictionary.Add
				// throw.
				_defaultBadgeByName.Add(texture.name, texture);
			}
		}
		#endregion

	}
}
