/*
 * Flags the graph manager to reset the next block it runs, then fires output 0.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerResetBlock : GenericPlayerBlock<ResetBlock>
	{
		#region Inherited Methods
		public override void OnExecute()
		{
			_sim.GraphManager.ResetNextBlock = true;
			TriggerOutput(0);
		}
		#endregion
	}
}
