/*
 * The built-in studio voice: fixed ID, studio provider and generic gender, with a localized name.
 */
namespace SYDENOR.VTS
{
	public class StudioVoice : Voice
	{
		public override string DisplayName => Loc.Get("StudioVoice");

		#region Constructor
		public StudioVoice() : base("STUDIO_VTS", "", EProvider.STUDIO, "STUDIO_VTS", EGender.Generic) { }
		#endregion
	}
}
