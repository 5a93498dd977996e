using System.Collections;
using System.Collections.Generic;

namespace SYDENOR.UndoRedo
{
    // Undoable command that encapsulates other commands, allowing us to manipulate them as a single command
    public class CommandGroup : Command, IEnumerable<Command>
    {
        /// <summary>
        /// Commands are kept in execution order; Undo walks the list backwards and Redo forwards,
        /// so insertion order is the replay order.
        /// </summary>
        private List<Command> _commands = new List<Command>();

        public CommandGroup()
        {
        }
        
        public CommandGroup(List<Command> commands)
        {
            // The list is copied, so later changes to the caller's list do not affect this group.
            _commands.AddRange(commands);
        }
        
        public void Add(Command command)
        {
            _commands.Add(command);
        }

        // Undo all the commands in this group
        public override void Undo()
        {
            // Undo in the opposite order than the execution order
            for (var i = _commands.Count - 1; i >= 0; i--)
            {
                _commands[i].Undo();
            }
        }

        // Redo all the commands in this group
        public override void Redo()
        {
            // Redo in the initial order
            for (var i = 0; i < _commands.Count; i++)
            {
                _commands[i].Redo();
            }
        }
        
        public IEnumerator<Command> GetEnumerator()
        {
            return _commands.GetEnumerator();
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _commands.GetEnumerator();
        }
    }
}
