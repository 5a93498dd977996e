/*
 * Holds a variables-related message, optionally with a DataRef to the scenario, block and string
 * data it concerns; the message-only constructor leaves Reference null.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS
{
    public class VariablesError
    {
        public string Message { get; private set; }
        public DataRef Reference { get; private set; }

        public VariablesError(string message)
        {
            Message = message;
        }

        public VariablesError(string message, Scenario scenario, Block block, StringData data)
        {
            Message = message;
            Reference = new DataRef(scenario, block, data);
        }
    }
}
