/*
 * Starts the scene graph by firing output 0, or logs an error when the start block has no outputs.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerScenarioStartBlock : GenericPlayerBlock<ScenarioStartBlock>
	{
		#region Inherited Methods
		public override void OnExecute()
		{
			if (Model.Outputs.Count > 0)
			{
				TriggerOutput(0);
			}
			else
			{
                Utils.LogError("Cannot continue scene graph, there is no output for scenestartblock");
			}
		}
		#endregion
	}
}
