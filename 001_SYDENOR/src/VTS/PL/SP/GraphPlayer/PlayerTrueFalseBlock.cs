/*
 * Hides the 360 display and turns off look-around while the true/false panel runs, then turns
 * look-around back on at exit before the base exit logic.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerTrueFalseBlock : PlayerBlockDisplayable<PlayerTrueFalseBlock, TrueFalseBlock>
	{
		public override void OnExecute()
		{
			_sim.Hide360Display();
			_sim.Allow360LookAround(false);

			base.OnExecute();
		}

		public override void Exit()
		{
			_sim.Allow360LookAround(true);
			
			base.Exit();
		}	
	}
}
