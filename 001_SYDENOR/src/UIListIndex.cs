/*
 * Shows a zero-based index as a one-based label, so Init(0) displays 1.
 */
using TMPro;
using UnityEngine;

namespace SYDENOR
{
	public class UIListIndex : MonoBehaviour
	{
		[SerializeField]
		private TMP_Text _indexLabel;

		public void Init(int index)
		{
			this._indexLabel.text = (index + 1).ToString();
		}
	}
}
