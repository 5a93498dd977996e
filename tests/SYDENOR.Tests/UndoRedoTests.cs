using SYDENOR.UndoRedo;
using SYDENOR.VTS;
using Xunit;

namespace SYDENOR.Tests
{
    public class UndoRedoTests
    {
        readonly UndoManager _undoManager = new UndoManager();
        readonly CommandCollector _collector;
        readonly CommandDataRoot _root;

        public UndoRedoTests()
        {
            _collector = new CommandCollector(_undoManager);
            _root = new CommandDataRoot(DataFactory.CreateFromJson("{\"Prod\":{\"ScormAttemptLimit\":3},\"Items\":[\"a\"],\"Keep\":{\"k\":1.5}}"), _collector);
        }

        [Fact]
        public void ValueChange_IsUndoneAndRedone()
        {
            var config = DataObject.Create<VTSConfigData>(_root.Data);
            // Changes made outside RecordCommand, such as the defaults Create added, are not recorded.
            Assert.Equal(0, _undoManager.Count);

            _collector.RecordCommand(() => config.Prod.ScormAttemptLimit.Value = 5);
            Assert.Equal(1, _undoManager.Count);

            _undoManager.Undo();
            Assert.Equal(3, config.Prod.ScormAttemptLimit.Value);
            Assert.Equal(1, _undoManager.CanceledCount);

            _undoManager.Redo();
            Assert.Equal(5, config.Prod.ScormAttemptLimit.Value);
            Assert.Equal(0, _undoManager.CanceledCount);
        }

        [Fact]
        public void SeveralChangesInOneRecord_AreUndoneTogetherInReverseOrder()
        {
            var data = (DictionaryData)_root.Data;
            ListData items = data.GetList("Items");

            _collector.RecordCommand(() =>
            {
                items.Add(new StringData("b"));
                items.Move(1, 0);
                data.Remove("Keep");
            });
            Assert.IsType<CommandGroup>(_undoManager.LastCommand);
            Assert.Equal("{\"Prod\":{\"ScormAttemptLimit\":3},\"Items\":[\"b\",\"a\"]}", _root.Serialize());

            _undoManager.Undo();
            Assert.Equal("{\"Prod\":{\"ScormAttemptLimit\":3},\"Items\":[\"a\"],\"Keep\":{\"k\":1.5}}", _root.Serialize());
            // The restored entry is a new node that belongs to the tree again.
            Assert.Same(_root, data.GetDictionary("Keep").GetFloatData("k").Root);

            _undoManager.Redo();
            Assert.Equal("{\"Prod\":{\"ScormAttemptLimit\":3},\"Items\":[\"b\",\"a\"]}", _root.Serialize());
        }

        [Fact]
        public void ChangesOfOneValueWithOneMergeObject_MergeOrCancelOut()
        {
            IntData limit = ((DictionaryData)_root.Data).GetDictionary("Prod").GetIntData("ScormAttemptLimit");
            var slider = new object();

            _collector.RecordCommand(() => limit.Value = 4, mergeObject: slider);
            _collector.RecordCommand(() => limit.Value = 6, mergeObject: slider);
            Assert.Equal(1, _undoManager.Count);

            // Another merge object starts a command of its own.
            _collector.RecordCommand(() => limit.Value = 7, mergeObject: new object());
            Assert.Equal(2, _undoManager.Count);

            _undoManager.Undo();
            Assert.Equal(6, limit.Value);
            _undoManager.Undo();
            Assert.Equal(3, limit.Value);

            // Going back to the first value drops the merged command.
            _collector.RecordCommand(() => limit.Value = 8, mergeObject: slider);
            _collector.RecordCommand(() => limit.Value = 3, mergeObject: slider);
            Assert.Equal(0, _undoManager.Count);
        }

        [Fact]
        public void LockBlocksUndo_NewCommandUnlocksAndClearsRedo()
        {
            IntData limit = ((DictionaryData)_root.Data).GetDictionary("Prod").GetIntData("ScormAttemptLimit");
            _collector.RecordCommand(() => limit.Value = 4);
            _collector.RecordCommand(() => limit.Value = 5);

            _undoManager.AddLock();
            _undoManager.Undo();
            Assert.Equal(5, limit.Value);

            _undoManager.RemoveLock();
            _undoManager.Undo();
            Assert.Equal(4, limit.Value);
            Assert.Equal(1, _undoManager.CanceledCount);

            _undoManager.AddLock();
            _collector.RecordCommand(() => limit.Value = 9);
            Assert.False(_undoManager.Locked);
            Assert.Equal(0, _undoManager.CanceledCount);
            Assert.Equal(2, _undoManager.Count);
        }

        [Fact]
        public void UndoOfDataThatIsGone_IsLoggedAndMovedToRedo()
        {
            var data = (DictionaryData)_root.Data;
            FloatData k = data.GetDictionary("Keep").GetFloatData("k");
            _collector.RecordCommand(() => k.Value = 2f);
            // Removed without recording: the command's location no longer leads anywhere.
            data.Remove("Keep");

            _undoManager.Undo();

            Assert.Equal(0, _undoManager.Count);
            Assert.Equal(1, _undoManager.CanceledCount);
            Assert.False(data.ContainsKey("Keep"));
        }
    }
}
