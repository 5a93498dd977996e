using UnityEngine;
using SYDENOR.VTS.Catalog;

namespace SYDENOR.VTS
{
	/// <summary>
	/// EWebMode = server context.
	/// Prod = current version of the VTS
	/// Preprod = new version of VTS but wip.
	/// Dev = not persistant, change at run time with arguments
	/// Custom = not persistant, can be modified for project access and tests, see ProjectEditor.CustomAPIURL
	/// </summary>
	public enum EWebMode { Prod = 0, Preprod = 1, Dev = 2, Custom = 3 }

}
