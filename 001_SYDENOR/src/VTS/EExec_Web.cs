/*
 * Web environments numbered 0 to 3; Prod is zero and so the default.
 */
namespace SYDENOR.VTS
{
	public enum EExec_Web
    {
		Prod = 0,
		Preprod = 1,
		Dev = 2,
        Localhost = 3
    }
}
