/*
 * Selects the download channel; Default is 0, the value an unset field takes.
 */
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Networking;

namespace SYDENOR.VTS.Download
{
	public enum EDownloadCanal { Default=0, Hidden = 1};
}
