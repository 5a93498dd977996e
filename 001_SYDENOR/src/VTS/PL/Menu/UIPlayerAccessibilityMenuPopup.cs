/*
 * Popup that initialises its embedded accessibility menu during its own initialisation.
 */
namespace SYDENOR.VTS.PL.Menu
{
	using UnityEngine;

	public class UIPlayerAccessibilityMenuPopup : UIPopup
	{
		[SerializeField]
		private UIPlayerAccessibilityMenu _content;

		protected override void OnInit()
		{
			_content.Init();
		}
	}
}
