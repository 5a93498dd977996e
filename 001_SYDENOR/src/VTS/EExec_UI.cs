/*
 * UI targets numbered 0 to 3, with Computer as the default zero.
 */
namespace SYDENOR.VTS
{
	public enum EExec_UI
	{
		Computer = 0,
		Tablet = 1,
		Smartphone = 2,
        VRHeadset = 3
    }
}
