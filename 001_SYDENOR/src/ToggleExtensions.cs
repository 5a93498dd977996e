/*
 * Subscribes callbacks to a Toggle's onValueChanged, with wrappers for parameterless calls, for
 * calls made only when switched on, and for showing a GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class ToggleExtensions
	{
		public static void AddListener(this Toggle toggle, UnityEngine.Events.UnityAction<bool> call)
		{
			toggle.onValueChanged.AddListener( call );
		}

		public static void AddListener(this Toggle toggle, UnityEngine.Events.UnityAction call)
		{
			// Each wrapper is a new lambda, so RemoveListener cannot remove it by passing the
			// original call.
			toggle.AddListener( value => { call.Invoke(); } );
		}

		public static void AddListenerIfOn(this Toggle toggle, UnityEngine.Events.UnityAction call)
		{
			toggle.AddListener( value =>
			{
				if (value)
				{
					call.Invoke();
				}
			} );
		}

		/// <summary>
		/// Sets the specified GameObject active based on the toggle's current value.
		/// </summary>
		public static void HandleActivation(this Toggle toggle, GameObject gameObject)
		{
			// The object matches the current state at once, then follows every later change.
			gameObject.SetActive( toggle.isOn );
			toggle.AddListener( value => { gameObject.SetActive( value ); } );
		}

		public static void RemoveListener(this Toggle toggle, UnityEngine.Events.UnityAction<bool> call)
		{
			toggle.onValueChanged.RemoveListener( call );
		}
	}
}
