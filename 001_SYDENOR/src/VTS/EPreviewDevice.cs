/*
 * Preview devices numbered 0 to 3; Computer is zero and so the default.
 */
namespace SYDENOR.VTS
{
	public enum EPreviewDevice
	{
		Computer = 0, 
		Tablet = 1, 
		IPad = 2, 
		Smartphone = 3
	}
}
