/*
 * Marks the current game finished and ends the scenario after a delay; no output fires.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerScenarioEndBlock : PlayerBlock
	{
		#region Inherited Methods
		public override void OnExecute()
		{
			_sim.CurrentGame.SetFinished(true);
			_sim.EndScenarioWithDelay();
		}
		#endregion
	}
}
