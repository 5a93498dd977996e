/*
 * Application modes: Editor is 0 and the default, Player is 1.
 */
namespace SYDENOR.VTS
{
	public enum EExec_App
	{
		Editor = 0,
		Player = 1
	}
}
