/*
 * Background colors: NoChange is -1, Alpha 0 and default, White 1, Black 2.
 */
namespace SYDENOR.VTS
{
	public enum EBackgroundColor
	{
		NoChange = -1,
        Alpha = 0,
		White,
		Black
	}
}
