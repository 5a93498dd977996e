/*
 * Pairs TimerBlock with PlayerTimerBlock and adds one int block variable named by
 * TimerBlock.VAR_CURRENT_TIME, together with the pauseCountdown function.
 */
using System.Collections.Generic;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class TimerBlockInfo : BlockInfoContainer<TimerBlock, PlayerTimerBlock>
    {
        /// <summary>
        /// Yields a new definition on each enumeration.
        /// </summary>
        public override IEnumerable<VTSVarDefinition> GetVariables()
        {
            yield return new BlockVarDefinition<int>(TimerBlock.VAR_CURRENT_TIME);
        }

        public override IEnumerable<Function> GetFunctions()
        {
            yield return new PauseTimerFunction();
        }

        public class PauseTimerFunction : Function
        {
            public PauseTimerFunction() : base("pauseCountdown")
            {
                // The bool argument is written to TimerPaused. If no scenario exists, or it has no
                // TimerManager component, the call does nothing.
                AddVoidOverload<bool>(pause =>
                {
                    if (ScenarioMain.Exists)
                    {
                        TimerManager timerMgr = ScenarioMain.Instance.GetComponent<TimerManager>();

                        if (timerMgr != null)
                        {
                            timerMgr.TimerPaused = pause;
                        }
                    }
                });
            }
        }
    }
}
