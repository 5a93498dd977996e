/*
 * Gathers the commands added while an action runs into one undoable unit. RecordCommand calls can
 * nest: a counter tracks depth, Add keeps commands only while it is above zero, and only the
 * outermost call registers the result with the UndoManager, clears the list and raises
 * OnCommandRegistered.
 */
using System;
using System.Collections.Generic;

namespace SYDENOR.UndoRedo
{
    public class CommandCollector
    {
        int _recordingStack;

        List<Command> _commands;

        public UndoManager UndoManager { get; private set; }

        public bool IsRecording {
            get
            {
                return _recordingStack > 0;
            }
        }

        public CommandCollector() : this(null)
        {
        }

        /// <summary>
        /// Starting with an empty delegate lets the event be raised without subscribers.
        /// </summary>
        public event CommandRegistered OnCommandRegistered = delegate { };

        public CommandCollector(UndoManager undoManager)
        {
            UndoManager = undoManager;
            _commands = new List<Command>();
        }

        public Command RecordCommand(Action action, bool autoFusion = false, object mergeObject = null)
        {
            _recordingStack++;
            // An exception from the action is logged and not rethrown, so the depth counter is
            // still decremented.
            try
            {
                action();
            }
            catch (Exception e)
            {
                Utils.LogError(e.ToString());
            }

            if (_recordingStack > 0)
            {
                _recordingStack--;
                if (_recordingStack == 0 && _commands.Count > 0)
                {
                    Command command = null;
                    // A single command is registered as is; two or more are wrapped in a
                    // CommandGroup. With nothing collected, or in a nested call, null is returned.
                    if (_commands.Count == 1)
                    {
                        command = _commands[0];
                    }
                    else
                    {
                        command = new CommandGroup(_commands);
                    }
                    if (UndoManager != null)
                    {
                        UndoManager.RegisterCommand(command, autoFusion, mergeObject);
                    }
                    _commands.Clear();
                    OnCommandRegistered(command);
                    return command;
                }
            }
            return null;
        }

        public void Add(Command command)
        {
            if (IsRecording)
            {
                _commands.Add(command);
            }
        }
    }
}
