/*
 * Three merge outcomes; NotMerged is zero and so the default value.
 */
namespace SYDENOR.UndoRedo
{
	public enum EMergeResult { NotMerged, Merged, Reversed }
}
