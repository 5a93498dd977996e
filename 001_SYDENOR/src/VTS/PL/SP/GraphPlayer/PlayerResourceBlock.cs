/*
 * Sets the visibility state of each listed inventory element, then always continues through output
 * 0.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerResourceBlock : GenericPlayerBlock<ResourceBlock>
	{
		public override void OnExecute()
		{
			foreach (ResourceState resourceState in Model.ResourceStates)
			{
				_sim.SetInventoryElementVisibility(resourceState.Reference.Value, resourceState.NewState.Value);
			}

			TriggerOutput(0);
		}
	}
}
