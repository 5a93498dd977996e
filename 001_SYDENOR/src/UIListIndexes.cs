/*
 * Keeps one numbered UIListIndex child for each element reported by a count callback, polling that
 * count every frame once Init has supplied it.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
	public class UIListIndexes : MonoBehaviour
	{
		private UIListIndexes.CountGetter _source;

		private int _count;

		public void Init(UIListIndexes.CountGetter source)
		{
			this._source = source;
		}

		public void Update()
		{
			if (this._source != null)
			{
				int num = this._source();
				if (this._count != num)
				{
					// Growing from 2 to 4 appends labels 3 and 4. Shrinking destroys the last
					// children first and stops early if none remain.
					while (this._count < num)
					{
						UIListIndex uilistIndex = Prefabs.Instantiate<UIListIndex>();
						this.transform.AddChildNormalized(uilistIndex, true);
						uilistIndex.Init(this._count);
						this._count++;
					}
					while (this._count > num && this.transform.childCount > 0)
					{
						UnityEngine.Object.DestroyImmediate(this.transform.GetChild(this.transform.childCount - 1).gameObject);
						this._count--;
					}
				}
			}
		}

		public delegate int CountGetter();
	}
}
