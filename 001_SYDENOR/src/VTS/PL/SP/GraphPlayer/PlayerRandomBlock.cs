/*
 * Sends execution down one randomly chosen output. With TriggerOnlyOnce off, any output including
 * 0 may be drawn each time. With it on, outputs from 1 upward are each taken at most once, and 0
 * is the fallback once they are used up. The taken indexes are written to and read from saved
 * state.
 */
using System;
using System.Collections.Generic;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerRandomBlock : GenericPlayerBlock<RandomBlock>, ISavableBlock
	{
		List<int> _alreadySelected = new List<int>();

		#region Inherited Methods
		public override void OnExecute()
		{
			if (!Model.TriggerOnlyOnce.Value)
			{
				TriggerOutput(UnityEngine.Random.Range(0, Block.Outputs.Count));
			}
			else
			{
				// Find a new output route
				List<int> candidates = new List<int>();
				// Starts at 1: with four outputs, the first three runs draw from 1, 2 and 3, and
				// the fourth run falls back to 0.
				for (int i = 1; i < Block.Outputs.Count; i++)
				{
					if (!_alreadySelected.Contains(i))
					{
						candidates.Add(i);
					}
				}

				// We found one, trigger it
				if (candidates.Count > 0)
				{
					int outputIndex = candidates[UnityEngine.Random.Range(0, candidates.Count)];
					_alreadySelected.Add(outputIndex);
					TriggerOutput(outputIndex);
				}
				// Default route not found, take the first one
				else
				{
					TriggerOutput(0);
				}
			}
		}

		public override void Reset()
		{
			// Empties the history, so every non-default output becomes eligible again.
			_alreadySelected.Clear();
		}

        public bool IsInDefaultState()
        {
			return _alreadySelected.Count == 0;
		}

        #endregion
        #region Save System

		public class Save
		{
			public const string ALREADY_SELECTED = "as";
		}

		public void SaveInternalState(DictionaryData state)
		{
			// The saved list is cleared and refilled, so it mirrors the current history exactly.
			var alreadySelected = state.GetOrCreateList(Save.ALREADY_SELECTED);
			alreadySelected.Clear();
            foreach (int index in _alreadySelected)
            {
				alreadySelected.Add(new IntData(index));
            }
		}

		public void LoadInternalState(DictionaryData state)
		{
            if (state.TryGetList(Save.ALREADY_SELECTED, out ListData alreadySelected))
            {
                foreach (IntData index in alreadySelected)
                {
					_alreadySelected.Add(index.Value);
                }
            }
		}
        #endregion
    }
}
