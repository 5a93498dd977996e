/*
 * Control modes numbered 0 to 2; Mouse is zero and so the default.
 */
namespace SYDENOR.VTS
{
	public enum EExec_Control
	{
		Mouse = 0,
		Gaze = 1,
		Controller = 2
	}
}
