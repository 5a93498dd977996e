using UnityEngine;

namespace SYDENOR.VTS.PLM.PageHome
{
	/// <summary>
	/// How a project is special or not (and thus which color to assign)
	/// Unlock = paid features / Default = no special lock / Perform = locked for perform platforms / Availability = locked because specific date / Catalog = the wrong version of catalog detected
	/// </summary>
	public enum EProjectLockType { Unlock = 0, Default, Perform, Availability, Catalog, Expiration, Platform}

    /// <summary>
    /// Things a player can do with a project (and by consequence what is associated with the project)
    /// </summary>
	public enum EProjectState { Playable = 0, ToDownload = 1, UpdateProject = 2, Locked = 3, Downloading = 4, UpdateCatalog = 5}

}
