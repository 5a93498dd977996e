/*
 * Return-point block storing timer settings: an active flag, a continue flag, a fixed duration or
 * a duration expression, and a display mode kept as an int. It has one input and two outputs.
 * TimerBlockInfo publishes the variable named by VAR_CURRENT_TIME.
 */
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class TimerBlock : ReturnPointBlock
    {
        public BoolData Active { get; private set; }
        public IntData Duration { get; private set; }
        public StringData VariableDuration { get; private set; }
        public BoolData Continue { get; private set; }

        public IntData DisplayModeData { get; private set; }

        public ETimeDisplayMode DisplayMode
        {
            get => (ETimeDisplayMode)DisplayModeData.Value;
            set => DisplayModeData.Value = (int)value;
        }

        public const string VAR_CURRENT_TIME = "_countdown";

        public TimerBlock() : base("Timer")
        {
        }

        /// <summary>
        /// The block's own values are read before base.Init. Duration defaults to 60 and
        /// DisplayMode to MinSec.
        /// </summary>
        protected override void Init(DictionaryData parameters)
        {
            Active = parameters.GetOrCreate("a", "Active", true);
            Continue = parameters.GetOrCreate("c", "Continue", false);
            Duration = parameters.GetOrCreate("d", "Duration", 60);
            VariableDuration = parameters.GetOrCreate("v", string.Empty);
            DisplayModeData = parameters.GetOrCreate("m", "DisplayMode", (int)ETimeDisplayMode.MinSec);

            base.Init(parameters);
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            // The duration expression is scanned only when the timer is active and Continue is
            // off; an inactive timer reports no variables from it.
            if (Active.Value && !Continue.Value)
            {
                refs.SearchVariableRefsInExpression(VariableDuration);
            }
        }
    }
}
