/*
 * Transition block for a wait that is either infinite, a fixed duration defaulting to 1, or a
 * duration given by an expression.
 */
namespace SYDENOR.VTS.Graphs
{
    public class WaitBlock : TransitionBlock
    {
        public BoolData Infinite { get; private set; }
        public FloatData Duration { get; private set; }
        public StringData VariableDuration { get; private set; }

        public WaitBlock() : base("Wait")
        {
        }

        protected override void Init(DictionaryData parameters)
        {
            Infinite = parameters.GetOrCreate("i", "Infinite", false);
            Duration = parameters.GetOrCreate("d", "Duration", 1f);
            VariableDuration = parameters.GetOrCreate("v", string.Empty);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            // The duration expression is searched for variables only when the wait is not
            // infinite.
            if (Infinite.Value == false)
            {
                refs.SearchVariableRefsInExpression(VariableDuration);
            }
        }
    }
}
