/*
 * Builds one event record as a list of text fields that Write joins with semicolons. The first two
 * fields are the event type and the cumulative play time in whole seconds.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    public class GameEvent
    {
        public const char SEPARATOR = ';';

        public const char COMMA = ',';

        public const char ID_SEPARATOR = '-';

        private List<string> _data = new List<string>();

        /// <summary>
        /// Total seconds are VTSPlayer's PreviousTime plus the time since the scenario started,
        /// truncated: 30.0 + 12.7 gives 42.
        /// </summary>
        public GameEvent(string type, params object[] data)
        {
            // The time is cumulative: the previous total plus seconds since scenario start,
            // truncated.
            int totalSeconds = (int)(PersistentSingleton<VTSPlayer>.Instance.PreviousTime + Time.time - Singleton<ScenarioMain>.Instance.StartTime);
            AddData(type, totalSeconds);
            AddData(data);
        }

        /// <summary>
        /// Chaining to the first constructor puts "b2" and the total time first. Then come the
        /// seconds spent in the block, the block type, its BlockID and the extra data.
        /// </summary>
        public GameEvent(PlayerBlock playerBlock, string blockType, params object[] data)
            : this("b2")
        {
            int blockSeconds = (int)(Time.time - playerBlock.StartTime);
            AddData(blockSeconds);
            AddData(blockType, new BlockID(playerBlock.Block));
            AddData(data);
        }

        /// <summary>
        /// Integer lists become one comma-separated field, and other items use ToString, so no item
        /// may be null.
        /// </summary>
        public void AddData(params object[] data)
        {
            foreach (object obj in data)
            {
                List<int> list = obj as List<int>;
                if (list != null)
                {
                    _data.Add(list.ToStringList(COMMA));
                }
                else
                {
                    _data.Add(obj.ToString());
                }
            }
        }

        public string Write()
        {
            return _data.ToStringList(';');
        }
    }
}
