/*
 * Log levels Info, Warning and Error, valued 0 to 2 in that order.
 */
namespace SYDENOR.VTS
{
	public enum ELogType
	{
		Info,
		Warning,
		Error
	}
}
