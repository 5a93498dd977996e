/*
 * Build methods with explicit values 0 to 6; None is zero, the default.
 */
namespace SYDENOR.VTS
{
	public enum EBuildMethod
	{
		None = 0,
		VTSPerform = 1,
		Scorm = 2,
		Web = 3,
		VTSPlayerManual = 4,
		VTSPlayerPackage = 5,
		Standalone = 6
	}
}
