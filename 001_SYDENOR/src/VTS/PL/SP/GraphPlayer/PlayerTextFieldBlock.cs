/*
 * Text-field block that hides the 360 display and disables 360 look-around when it runs, and
 * re-enables look-around on Exit before the base class finishes.
 */
using SYDENOR.VTS.Graphs;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerTextFieldBlock : PlayerBlockDisplayable<PlayerTextFieldBlock, TextFieldBlock>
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
