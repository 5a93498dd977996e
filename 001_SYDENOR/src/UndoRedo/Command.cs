#define LOG_COMMANDS

using SYDENOR;

#if LOG_COMMANDS
#endif

namespace SYDENOR.UndoRedo
{
    public abstract class Command
    {
        public abstract void Undo();

        public abstract void Redo();

        public bool AutoFusion { get; set; }

        public bool CheckedMerge { get; set; }

        public object MergeObject { get; set; }

        public virtual EMergeResult TryMerge(Command command)
        {
            return EMergeResult.NotMerged;
        }

#if LOG_COMMANDS
        public override string ToString()
        {
            return GetType().Name.WithBrackets();
        }
#endif
    }
}
