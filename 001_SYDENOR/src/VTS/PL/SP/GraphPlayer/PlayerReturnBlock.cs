/*
 * Jumps back by the model's mode: to output 0 of the last checkpoint block, or to the top of the
 * teleport stack. Any other mode ends the scenario after a delay.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerReturnBlock : GenericPlayerBlock<ReturnBlock>
	{
		#region Inherited Methods
		public override void OnExecute()
		{
			EReturnMode mode = Model.Mode.Value;

			switch (mode)
			{
				case EReturnMode.LastCheckpoint:
					_sim.GraphManager.MoveToBlock(PlayerCheckpointBlock.LastCheckpoint, 0);
					break;
				case EReturnMode.LastBlock:
					_sim.GraphManager.PopTeleportStack();
					break;
				default:
					// equivalent to END
					_sim.EndScenarioWithDelay();
					break;
			}
		}
		#endregion
	}
}
