namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    /// <summary>
    /// Group container. Function groups register by name at scenario start, and a later duplicate
    /// name replaces the earlier one.
    /// </summary>
    public class PlayerGroupBlock : GenericPlayerBlock<Graphs.GroupBlock>
    {
        public PlayerGroupStartBlock StartBlock { get; set; }
        
        /// <summary>
        /// From a function play block, when a block is reached in this function, this is the last game event that has triggered
        /// /!\ only supports 1 function call at a time: if the function is called multiple times, it is undefined if LastCaller is correct
        /// </summary>
        public PlayerFunctionCallBlock LastCaller { get; set; }

        public override void OnExecute()
        {
            TriggerOutput(0);
        }

        public override void OnScenarioStart()
        {
            base.OnScenarioStart();
            if (Model.IsFunction.Value)
            {
                _sim.GraphManager.Functions[Model.Name.Value] = this;
            }
        }
    }
}
