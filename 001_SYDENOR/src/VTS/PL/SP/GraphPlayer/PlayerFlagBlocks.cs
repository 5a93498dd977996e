/*
 * Three flag blocks. The check block tests boolean flags and routes to output 0 when the test
 * passes and to output 1 when it fails. The flag block writes one flag to its configured state and
 * continues. The set-flags block only resets its flags here; UISetFlagsPlayer shows its input and
 * writes the values. The flag block and the set-flags block set their flags to false in
 * OnScenarioStart, so each run starts with them cleared.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerCheckFlagsBlock : GenericPlayerBlock<CheckFlagsBlock>
    {
        public override void OnExecute()
        {
            // Output 0 means the condition holds and output 1 means it does not.
            TriggerOutput(Check() ? 0 : 1);
        }

        private bool Check()
        {
            // An empty flag list always passes, in both OR and AND mode.
            if (Model.Flags.Count == 0)
            {
                return true;
            }

            if (Model.ConditionIsOR.Value)
            {
                foreach (StringData flag in Model.Flags)
                {
                    // Equals against a boxed true counts only a stored bool true. A null, missing
                    // or non-bool value counts as not set.
                    if (Equals(_sim.GetVariableValue(flag.Value), true))
                    {
                        return true;
                    }
                }

                return false;
            }

            // AND mode: the first flag that is not true fails the whole check.
            foreach (StringData flag in Model.Flags)
            {
                if (!Equals(_sim.GetVariableValue(flag.Value), true))
                {
                    return false;
                }
            }

            return true;
        }
    }
    
    public class PlayerFlagBlock : GenericPlayerBlock<FlagBlock>
    {
        public override void OnExecute()
        {
            _sim.AssignVariable(this, Model.FlagInfo.Key, Model.FlagInfo.NewState.Value, false);
            TriggerOutput(0);
        }

        public override void OnScenarioStart()
        {
            base.OnScenarioStart();
            // Flags start each scenario as false, whatever NewState says.
            _sim.AssignVariable(this, Model.FlagInfo.Key, false, false);
        }
    }

    public class PlayerSetFlagsBlock : PlayerBlockDisplayable<PlayerSetFlagsBlock, SetFlagsBlock>
    {
        public override void OnScenarioStart()
        {
            base.OnScenarioStart();
            // Every listed flag is reset to false. The values typed later by the user come from
            // UISetFlagsPlayer.Validate.
            foreach (var flag in Model.Flags)
            {
                _sim.AssignVariable(this, flag.Key, false, false);
            }
        }
    }
}
