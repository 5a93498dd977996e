/*
 * Runs a pairing block with the simulator's 360 display hidden and look-around turned off, then
 * calls Allow360LookAround with its default argument on exit.
 */
using SYDENOR.UIStyle;
using SYDENOR.VTS.Graphs;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerPairingBlock : PlayerBlockDisplayable<PlayerPairingBlock, PairingBlock>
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
