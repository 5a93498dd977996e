/*
 * Opens the inventory at the model's item and fires output 0 when the open callback runs, or
 * closes it and fires output 0 at once.
 */
using SYDENOR.VTS.Graphs;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	/// <summary>
	/// Player implementation of OpenInventory block.
	/// </summary>
	public class PlayerOpenInventoryBlock : GenericPlayerBlock<OpenInventoryBlock>
	{
		public override void OnExecute()
		{
			if (Model.Open.Value)
			{
				_sim.OpenInventory(Model.ItemID.Value,
					()=>
					{
						TriggerOutput(0);
					});
			}
			else
			{
				_sim.CloseInventory();
				TriggerOutput(0);
			}
		}
	}
}
