/*
 * Base for one row: Init fills it; GetMainButton defaults to its own Button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public abstract class UIPopListItem<T> : MonoBehaviour
	{
		public abstract void Init(T item);

		public virtual Button GetMainButton()
		{
			return GetComponent<Button>();
		}
	}
}
