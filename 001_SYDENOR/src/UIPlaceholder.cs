/*
 * Fades a placeholder out when the watched text has content. Every frame the CanvasGroup alpha is
 * set to its starting value when the text is null or empty, and to 0 otherwise.
 */
using SYDENOR;
using TMPro;
using UnityEngine;

namespace SYDENOR
{
	[RequireComponent(typeof(CanvasGroup))]
	public class UIPlaceholder : MonoBehaviour
	{
		[SerializeField]
		private TMP_Text _sourceText;

		private CanvasGroup _canvasGroup;

		private float _startOpacity;

		private void Awake()
		{
			this._canvasGroup = base.GetComponent<CanvasGroup>();
			this._startOpacity = this._canvasGroup.alpha;
			this.UpdateDisplay();
		}

		public void Update()
		{
			this.UpdateDisplay();
		}

		private void UpdateDisplay()
		{
			this._canvasGroup.alpha = (string.IsNullOrEmpty(this._sourceText.text) ? this._startOpacity : 0f);
		}
	}
}
