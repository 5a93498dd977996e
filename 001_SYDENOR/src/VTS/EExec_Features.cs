/*
 * Feature levels where Normal, not None, is zero and thus the default.
 */
namespace SYDENOR.VTS
{
	public enum EExec_Features
	{
		Normal = 0,
		None = 1,
		All = 2
	}
}
