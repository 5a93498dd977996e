/*
 * Sets whether 360 look-around is available from the model, then fires output 0.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerLookModeBlock : GenericPlayerBlock<LookModeBlock>
	{
		#region Inherited Methods
		public override void OnExecute()
		{
			_sim.Allow360LookAround(Model.Available.Value, true);
			TriggerOutput(0);
		}
		#endregion
	}
}
