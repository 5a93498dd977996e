/*
 * Update check modes 0 to 2; NoCheck is zero and so the default.
 */
namespace SYDENOR.VTS
{
	public enum EExec_Updates
	{
		NoCheck = 0,
		NormalCheck = 1,
        ForceNewVersionDisplay = 2
	}
}
