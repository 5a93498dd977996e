/*
 * Counts executions of the block and fires True while the count is within a target, then False.
 * The count survives save and load under a one-letter key and returns to zero on Reset.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerCounterBlock : GenericPlayerBlock<CounterBlock>, ISavableBlock
    {
        private int _count;

        public override void OnExecute()
        {
            // The counter increments before the comparison. With a target of 3, the first three
            // executions give True and the fourth onward give False.
            _count++;
            int target = PlayerVariableUtils.GetVariableInt(this, Model.Target.Value, Model.VariableTarget, ENumberSign.Positive);
            if (_count <= target)
            {
                TriggerOutput(EFlowOutput.True);
            }
            else
            {
                TriggerOutput(EFlowOutput.False);
            }
        }

        public override void Reset()
        {
            _count = 0;
        }

        public bool IsInDefaultState()
        {
            return _count == 0;
        }

        public class Save {
            public const string COUNT = "c";
        }

        public void SaveInternalState(DictionaryData state)
        {
            state.GetOrCreate(Save.COUNT, 0).Value = _count;
        }

        public void LoadInternalState(DictionaryData state)
        {
            // If the key is absent, the current count is kept unchanged.
            if(state.TryGetInt(Save.COUNT, out IntData cData)) {
                _count = cData.Value;
            }
        }
    }
}
