/*
 * Delays the graph. A finite wait reads its duration from a constant or from a variable
 * constrained to be positive, and triggers output 0 after that many seconds on a simulation
 * coroutine, which Exit stops.
 */
using SYDENOR.VTS.Graphs;
using System.Collections;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerWaitBlock : GenericPlayerBlock<WaitBlock>
    {
        #region Members

        private Coroutine _waitCoroutine;
        #endregion
        #region Lifecycle

        public override void OnExecute()
        {
            // An infinite wait triggers no output here; the block stays active until it is exited.
            if (!Model.Infinite)
            {
                float duration = PlayerVariableUtils.GetVariableFloat(this, Model.Duration, Model.VariableDuration, ENumberSign.Positive);

                // A duration of zero continues immediately, in the same call.
                if (duration > 0f)
                {
                    _waitCoroutine = _sim.StartCoroutine(End(duration));
                }
                else
                {
                    TriggerOutput(0);
                }
            }
        }

        public override void Exit()
        {
            if (_waitCoroutine != null)
            {
                _sim.StopCoroutine(_waitCoroutine);
            }
        }
        #endregion

        private IEnumerator End(float duration)
        {
            yield return new WaitForSeconds(duration);

            TriggerOutput(0);
        }
    }
}
