/*
 * ScenerySlotsBlock holds a list of per-slot media settings bound to the "s" list. Init keeps at
 * least one entry in that list. Reference collection delegates to each entry, and SetMediaRef
 * writes only into the first entry.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class ScenerySlotsBlock : TransitionBlock
    {
        public ObservableList<ScenerySlotsValue> ScenerySlotsValues { get; private set; } = new ObservableList<ScenerySlotsValue>();

        public ScenerySlotsBlock() : base("ScenerySlots")
        { }

        protected override void Init(DictionaryData parameters)
        {
            BindUtils.Bind(parameters.GetOrCreateList("s", "ResourceStates"), ScenerySlotsValues);
            ScenerySlotsValues.ForceAtLeastOneElement();
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            foreach (var slotsValue in ScenerySlotsValues)
            {
                slotsValue.OnGetRefs(refs);
            }
        }

        /// <summary>
        /// A null value is ignored. Only the first slot's media reference changes, and the rest are
        /// left alone.
        /// </summary>
        public void SetMediaRef(string value)
        {
            if (ScenerySlotsValues.Count > 0 && value != null)
            {
                ScenerySlotsValues[0].MediaReference.Value = value;
            }
        }
    }

    public class ScenerySlotsBlockInfo : BlockInfoContainer<ScenerySlotsBlock, PlayerScenerySlotsBlock>
    { }
}
