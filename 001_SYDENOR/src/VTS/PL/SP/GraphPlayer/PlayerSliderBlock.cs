/*
 * Runs a slider block the same way as the pairing block: it hides the 360 display and disables
 * look-around before the base execute, and calls Allow360LookAround with its default argument on
 * exit.
 */
using SYDENOR.UIStyle;
using SYDENOR.VTS.Graphs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerSliderBlock : PlayerBlockDisplayable<PlayerSliderBlock, SliderBlock>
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
