/*
 * Creates a UIPopup from Prefabs by type or prefab name and calls Init before returning it;
 * ShowPopupOnClick binds this to a button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class Popup
	{
		public static void ShowPopupOnClick<TPopup>(this Button button) where TPopup : UIPopup
		{
			// Creates a new popup on every click.
			button.AddListener(() => Show<TPopup>());
		}

		public static TPopup Show<TPopup>() where TPopup : UIPopup
		{
			TPopup popup = Prefabs.Instantiate<TPopup>();
			popup.Init();
			return popup;
		}

		public static TPopup Show<TPopup>(string prefabName) where TPopup : UIPopup
		{
			TPopup popup = Prefabs.Instantiate<TPopup>(prefabName);
			popup.Init();
			return popup;
		}
	}
}
