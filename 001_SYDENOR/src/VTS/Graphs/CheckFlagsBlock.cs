/*
 * Block that tests a list of flag names stored under "f", combining them with OR or with AND as
 * set by ConditionIsOR, and routes through one input and two outputs. During reference collection,
 * every flag is reported as a variable that is read, and an empty name raises a warning.
 */
namespace SYDENOR.VTS.Graphs
{
    public class CheckFlagsBlock : Block
    {
        public ListData Flags { get; private set; }
        public BoolData ConditionIsOR { get; private set; }

        public CheckFlagsBlock() : base("CheckFlags") 
        { 
        }


        protected override void Init(DictionaryData parameters)
        {
            Flags = parameters.GetOrCreateList("f", "Flags");
            ConditionIsOR = parameters.GetOrCreate("m", "ModeOr", false);

            // A stored list with no entries gets one blank flag, which raises the empty-flag
            // warning until a name is filled in.
            if (Flags.Count == 0)
            {
                Flags.Add(new StringData(string.Empty));
            }
        }


        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
            AddConnector(EBlockConnectorType.Output);
        }


        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            foreach (StringData flag in Flags)
            {
                refs.AddVariable_Get(flag);
                if (refs.searchSuggestions && flag.IsNullOrEmpty)
                {
                    refs.AddSuggestion(ESuggestionType.Warning, flag, "CheckFlag_EmptyFlag");
                }
            }
        }
    }
}
