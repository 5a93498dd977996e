/*
 * Makes the sibling Button show a dialog for a message key on click, and exposes that key through
 * GetKeys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public class UIOpenPopupButton : MonoBehaviour, ILocalizationKeyContainer
	{
		[SerializeField]
		private string _messageKey;

		private void Start()
		{
			base.GetComponent<Button>().ShowDialogOnClick(this._messageKey);
		}

		public IEnumerable<string> GetKeys()
		{
			yield return this._messageKey;
			yield break;
		}
	}
}
