/*
 * A block that invokes a function group. Execution passes through GraphManager.CallFunction with
 * the triggered input. ApplyParams writes each of the function's parameters into a scenario
 * variable. A parameter takes the call block's override when one exists under its variable name
 * and the function's default otherwise. Text parameters go through ReplaceTextVariables; other
 * parameters are evaluated as expressions by the simulator.
 */
namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerFunctionCallBlock : GenericPlayerBlock<Graphs.FunctionCallBlock>
    {
        public override void OnExecute()
        {
            _sim.GraphManager.CallFunction(this, TriggeredInput);
        }

        public void ApplyParams(Graphs.GroupBlock function)
        {
            foreach (var fp in function.FunctionParams)
            {
                string varKey = fp.VariableName.Value;
                object value;
                if (fp.IsTextVariable.Value)
                {
                    TextModel text;
                    // A text override is stored as a dictionary and rebuilt into a TextModel.
                    // Without an override the function's own Text is used.
                    if(Model.ParamsOverrides.TryGetDictionary(varKey, out var dico))
                    {
                        text = TextModel.CreateTextModel(dico, true);
                    }
                    else
                    {
                        text = fp.Text;
                    }

                    value = ScenarioMain.ReplaceTextVariables(text, false);
                }
                else
                {
                    // A non-text override is an expression string. Without one, the function's
                    // default Expression is evaluated instead.
                    if(!Model.ParamsOverrides.TryGetString(varKey, out var code))
                    {
                        code = fp.Expression;
                    }
                    value = _sim.ParseExpression(this, code);
                }

                // The variable is assigned with the final argument true, unlike the flag blocks,
                // which pass false.
                _sim.AssignVariable(this, fp.VariableName, value, true);
            }
        }
    }
}
