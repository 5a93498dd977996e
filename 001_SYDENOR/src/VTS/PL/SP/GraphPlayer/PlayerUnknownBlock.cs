/*
 * Passes execution straight on by firing output 0 and doing nothing else.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerUnknownBlock : PlayerBlock
	{
		public override void OnExecute()
		{
			TriggerOutput(0);
		}
	}
}
