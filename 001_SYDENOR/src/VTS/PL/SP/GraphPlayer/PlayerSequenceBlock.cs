/*
 * Fires its outputs in turn on successive executions, wrapping after the last one. The position
 * survives saves under key "i".
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerSequenceBlock : GenericPlayerBlock<SequenceBlock>, ISavableBlock
    {
        public class Save
        {
            public const string INDEX = "i";
        }

        private int _index = 0;

        public override void OnExecute()
        {
            int output = _index;
            _index++;
            // With 3 outputs, executions fire 0, 1, 2, 0, 1 and so on.
            if (_index == Block.Outputs.Count)
                _index = 0;
            TriggerOutput(output);
        }

        public override void Reset()
        {
            _index = 0;
        }

        public bool IsInDefaultState()
        {
            // The save system can use this to know whether there is state worth storing.
            return _index == 0;
        }

        public void SaveInternalState(DictionaryData state)
        {
            state.GetOrCreate(Save.INDEX, 0).Value = _index;
        }

        public void LoadInternalState(DictionaryData state)
        {
            if (state.TryGetInt(Save.INDEX, out var idx))
                _index = idx.Value;
        }
    }
}
