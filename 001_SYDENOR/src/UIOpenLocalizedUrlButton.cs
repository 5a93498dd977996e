/*
 * Opens the localized URL looked up from a key when the Button on the same object is clicked, and
 * reports that key through GetKeys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
	public class UIOpenLocalizedUrlButton : MonoBehaviour, ILocalizationKeyContainer
	{
		[SerializeField]
		private string _urlKey;

		public string Url
		{
			get
			{
				return this._urlKey;
			}
		}

		private void Start()
		{
			base.GetComponent<Button>().AddListener(new UnityAction(this.OpenUrl));
		}

		private void OpenUrl()
		{
			if (!string.IsNullOrEmpty(this._urlKey))
			{
				Utils.OpenURL(Loc.Get(this._urlKey));
			}
		}

		/// <summary>
		/// Yields the single key whether or not it is set.
		/// </summary>
		public IEnumerable<string> GetKeys()
		{
			yield return this._urlKey;
			yield break;
		}
	}
}
