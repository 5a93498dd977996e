/*
 * Data for one placement point in a scenery: a position and a rotation, each defaulting to zero.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
	public class ScenerySlot : DataObject
	{
		public Vector3Data Position { get; private set; }
		public Vector3Data Rotation { get; private set; }

		#region Data
		 
		protected override void Create(bool isNew)
		{
			Position = Data.GetOrCreate("Position", "p", Vector3.zero);
			Rotation = Data.GetOrCreate("Rotation", "r", Vector3.zero);
		}
		 
		#endregion
	}
}
