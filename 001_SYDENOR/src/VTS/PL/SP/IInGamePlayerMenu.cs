using UnityEngine;

namespace SYDENOR.VTS.PL.SP
{
	/// <summary>
	/// This interface is used to be more generic about the player menu. 
	/// </summary>
	public interface IInGamePlayerMenu {
		/// <summary>
		/// Lets callers handle the menu's GameObject without knowing the concrete menu type.
		/// </summary>
		GameObject GameObject { get; }
		void DisplayMenu(bool value);
		/// <summary>
		/// Toggles between open and closed; Opened reports the result.
		/// </summary>
		void SwitchState();
		bool Opened { get; }
	}

}
