/*
 * Keeps a capped history of executed commands and a stack of undone ones for redo. RegisterCommand
 * clears the redo stack, tries to merge the new command into the last one, and appends it if no
 * merge happened, dropping the oldest entry past the cap. Undo and Redo move commands between the
 * two collections, log any exception a command throws, and follow AutoFusion flags to undo or redo
 * chained commands in a single call. A lock counter blocks Undo and Redo but not registration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.UndoRedo
{
    public class UndoManager
    {
        public event CommandEvent OnCommandRegistered = delegate {  };
        public event CommandEvent OnCommandUndone = delegate {  };
        public event CommandEvent OnCommandRedone = delegate {  };
        public event CommandEvent OnAnyCommand = delegate {  };

        public int Count => _executed.Count;
        public int CanceledCount => _canceled.Count;
        public Command LastCommand => _executed.Count > 0 ? _executed.Last.Value : null;
        /// <summary>
        /// True only while a command's Undo or Redo is running, which lets callers tell a replay
        /// from a new change.
        /// </summary>
        public bool IsUndoRedoOnGoing { get; private set; }
        public bool Locked => _locked > 0;

        private LinkedList<Command> _executed = new LinkedList<Command>();
        private Stack<Command> _canceled = new Stack<Command>();
        private int _historyMax;
        /// <summary>
        /// Lock count changed by AddLock and RemoveLock. Nested locks need matching removals, and
        /// RemoveLock never takes the count below zero.
        /// </summary>
        private int _locked = 0;

        public UndoManager(int historyMax = 500)
        {
            _historyMax = historyMax;
        }
        
        public void ForceUnlock()
        {
            _locked = 0;
        }
        
        /// <summary>
        /// Registering resets the lock count to zero, so any lock held across this call is
        /// released.
        /// </summary>
        public void RegisterCommand(Command command, bool autoFusion = false, object mergeObject = null)
        {
            // When registering a command, we should force unlock to make sure there is no problem
            ForceUnlock();
            
            // A new command makes the redo branch invalid, so the undone commands are discarded.
            _canceled.Clear();

            if (command.CheckedMerge)
            {
                command.MergeObject = mergeObject;
            }
            
            // Try to merge it with the last one
            var result = EMergeResult.NotMerged;
            if (_executed.Count > 0)
            {
                var last = _executed.Last.Value;
                // A merge is attempted only when neither command is merge-checked, or when both
                // are and they share the same MergeObject reference.
                if ((!last.CheckedMerge && !command.CheckedMerge) || (last.CheckedMerge && command.CheckedMerge && last.MergeObject == command.MergeObject))
                {
                    result = _executed.Last.Value.TryMerge(command);
                
                    // If the command was reversed by the merge, we remove it entirely
                    if (result == EMergeResult.Reversed)
                    {
                        _executed.RemoveLast();
                    }
                }
            }
            
            // A merged command is not added, and a Reversed result has also removed the previous
            // command. The events still fire with the new command in either case.
            if (result == EMergeResult.NotMerged)
            {
                command.AutoFusion = autoFusion;
                _executed.AddLast(command);
                
                // Example: with the default cap of 500, the 501st command evicts the oldest one,
                // so at most 500 steps can be undone.
                if (_executed.Count > _historyMax)
                {
                    _executed.RemoveFirst();
                }
            }
            
            OnCommandRegistered(command);
            OnAnyCommand(command);
        }
        
        public void Undo()
        {
            if (Locked || _executed.Count <= 0)
            {
                return;
            }
            
            var command = _executed.Last.Value;
            _executed.RemoveLast();

            IsUndoRedoOnGoing = true;
            try
            {
                command.Undo();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception during Undo: " + e);
            }
            IsUndoRedoOnGoing = false;

            // The command is pushed even if its Undo threw, so it can still be redone.
            _canceled.Push(command);
            
            OnCommandUndone(command);
            OnAnyCommand(command);
            
            // AutoFusion ties a command to the one before it. Undo continues recursively until it
            // reaches a command without the flag or the history is empty.
            if (command.AutoFusion)
            {
                Undo();
            }
        }
        
        public void Redo()
        {
            if (Locked || _canceled.Count <= 0)
            {
                return;
            }
            
            var command = _canceled.Pop();

            IsUndoRedoOnGoing = true;
            try
            {
                command.Redo();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception during Redo: " + e);
            }
            IsUndoRedoOnGoing = false;

            _executed.AddLast(command);
            
            OnCommandRedone(command);
            OnAnyCommand(command);
            
            // On redo, the chain continues while the next command to redo is flagged, so a fused
            // group comes back in its original order.
            if (_canceled.Count > 0 && _canceled.Peek().AutoFusion)
            {
                Redo();
            }
        }
        
        public void Clear()
        {
            _executed.Clear();
            _canceled.Clear();
        }
        
        public void AddLock()
        {
            _locked++;
        }

        public void RemoveLock()
        {
            if (_locked > 0)
            {
                _locked--;
            }
        }
    }
}
