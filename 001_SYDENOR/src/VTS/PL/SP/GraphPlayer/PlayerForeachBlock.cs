/*
 * Runs a graph loop over a dictionary or list variable, handing out one element per execution.
 * OnExecute restarts through StartForeach when input 0 fires or no collection is held.
 * GetNextElement then advances and writes the Key, Element and Index variables, and the block
 * fires output 1 for another element, or output 0 when the walk is done or an error occurs.
 * Position is kept both in the Index variable, 1-based, and in _localIndex, 0-based. Only
 * _localIndex is saved and loaded, so a restart that does not reset the index resumes from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerForeachBlock : GenericPlayerBlock<ForeachBlock>, ISavableBlock
    {
        public class Save
        {
            public const string LOCAL_INDEX = "li";
        }

        /// <summary>
        /// Set only when iterating a dictionary; a non-null value tells GetNextElement to look each
        /// value up by key.
        /// </summary>
        private Dictionary<string, object> _dictionary;
        /// <summary>
        /// Either the iterated list itself or, for a dictionary, a snapshot of its keys.
        /// </summary>
        private List<object> _collection;
        /// <summary>
        /// Count captured at start and compared on each step, to detect a list that grew or shrank.
        /// </summary>
        private int _listCount;
        /// <summary>
        /// Zero-based position of the last element handed out, -1 before the first.
        /// </summary>
        private int _localIndex;

        public override void OnExecute()
        {
            // If inputs shouldn't be saved or are reseted
            if (TriggeredInput == 0 || _collection == null)
            {
                StartForeach();
            }
            if (_collection != null && GetNextElement())
                TriggerOutput(1);
            else
                TriggerOutput(0);
        }

        private void StartForeach()
        {
            if (!Model.Collection.HasValue)
            {
                _sim.AddLocalizedVarError(this, Model.Collection, "Foreach_Missing_Value");
                return;
            }

            object value;
            if (!_sim.VariablesManager.TryGetValue(Model.Collection.Value, out value))
            {
                _sim.AddLocalizedVarError(this, Model.Collection, "Collection_NotFound");
                return;
            }

            _dictionary = null;
            if (value is Dictionary<string, object>)
            {
                _dictionary = (Dictionary<string, object>)value;
                // Keys are copied, so the count check cannot see a removed entry; the lookup in
                // GetNextElement catches it instead.
                _collection = new List<object>(_dictionary.Keys);
                if (Model.Key.HasValue)
                {
                    // Clears the key variable so it holds no stale key before the first step.
                    _sim.AssignVariable(this, Model.Key, string.Empty);
                }
            }
            else if (value is List<object>)
            {
                _collection = (List<object>)value;
            }
            else
            {
                _sim.AddLocalizedVarError(this, Model.Collection, "Foreach_Collection_Cast_Error");
                return;
            }
            _listCount = _collection.Count;

            // On any other input with no collection, the index is left as it is so the loop
            // resumes.
            if (TriggeredInput == 0)
            {
                if (Model.Index.HasValue)
                {
                    _sim.AssignVariable(this, Model.Index, 0);
                }
                _localIndex = -1;
            }
        }

        private bool GetNextElement()
        {
            if (_collection.Count != _listCount)
            {
                _sim.AddLocalizedVarError(this, Model.Collection, "Foreach_Collection_Changed_Error");
                return false;
            }
            int index;
            // The Index variable takes priority over _localIndex when it exists, so graph code
            // that changes it moves the loop. It stores position plus one: a value of 2 gives
            // index 1, which is incremented to 2, the third element, and the variable is then set
            // to 3.
            if (!_sim.VariablesManager.TryGetValue(Model.Index.Value, out object i))
            {
                index = _localIndex;
            }
            else if (i is int index_0)
            {
                index = index_0 - 1;
            }
            else
            {
                _sim.AddLocalizedVarError(this, Model.Index, "Foreach_Index_Cast_Error");
                return false;
            }
            index++;

            if (index >= _collection.Count)
            {
                return false;
            }

            object value;

            if (_dictionary != null)
            {
                string key = _collection[index] as string;
                if (Model.Key.HasValue)
                {
                    _sim.AssignVariable(this, Model.Key, key);
                }
                if (_dictionary.TryGetValue(key, out object value_0))
                {
                    value = value_0;
                }
                else
                {
                    _sim.AddLocalizedVarError(this, Model.Collection, "Foreach_Collection_Changed_Error");
                    return false;
                }
            }
            else
            {
                value = _collection[index];
            }

            if (Model.Element.HasValue)
            {
                _sim.AssignVariable(this, Model.Element, value);
            }

            if (Model.Index.HasValue)
            {
                _sim.AssignVariable(this, Model.Index, index + 1);
            }
            _localIndex = index;

            return true;
        }

        public bool IsInDefaultState()
        {
            return _collection == null;
        }

        public void SaveInternalState(DictionaryData state)
        {
            state.GetOrCreate(Save.LOCAL_INDEX, 0).Value = _localIndex;
        }

        public void LoadInternalState(DictionaryData state)
        {
            if (state.TryGetInt(Save.LOCAL_INDEX, out IntData index))
            {
                _localIndex = index.Value;
            }
        }
    }
}
