namespace SYDENOR.VTS.Avatars
{
	//	Avatar Ghost modes
	//	Editing : Character slot is used (character is defined) & avatar is tagged as missing (the corresposnding avatar for this character hasn't been loaded) => avatar ghost is showed by the missing item sprite
	//	Editing : Character slot is used (character is defined) & the avatar is loaded => avatar ghost isn't showed + avatar is attached to the slot
	//	Editing : No character is define in the character slot => a default ghost avatar is showed + no corresponding avatar is attached to the slot => you can create a new avatar
	public class AvatarGhostInfo
	{
		public bool EmptySlot { get; set; }
		public Character Character { get; set; }
		public ContextCharacter ContextCharacter { get; set; }
		public bool MissingCharacter { get; set; }
		public bool MissingAvatar { get; set; }

		public string AvatarID { get; set; }

		/// <summary>
		/// Compares only the IDs and flags, not ContextCharacter. GetHashCode still uses reference
		/// identity, so instances that compare equal can hash differently.
		/// </summary>
		public override bool Equals(object obj)
		{
			var ac = obj as AvatarGhostInfo;
			return (ac != null && ac.AvatarID == AvatarID &&
				ac.EmptySlot == EmptySlot && ac.MissingAvatar == MissingAvatar && ac.MissingCharacter == MissingCharacter
				&& ac.Character?.ID.Value == Character?.ID.Value);

		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
