/*
 * Hides the 360 display and turns off 360 look-around before the base form display runs, and turns
 * look-around back on when the block exits.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerFormBlock : PlayerBlockDisplayable<PlayerFormBlock, FormBlock>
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
