/*
 * Hides the 360 display and locks look-around while a message block runs, then restores
 * look-around on exit.
 */
namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerMessageBlock : PlayerBlockDisplayable<PlayerMessageBlock, SYDENOR.VTS.Graphs.MessageBlock>
	{
		public override void OnExecute()
        {
			_sim.Hide360Display();
			_sim.Allow360LookAround(false);
            base.OnExecute();
        }
		public override void Exit()
		{
			_sim.Allow360LookAround();
			base.Exit();
		}
    }
}
