/*
 * In-memory buffer of trace entries held as a ListData. AddTrace fills it. It is read out either
 * as one serialized list for upload or as one string per entry for appending to a file.
 * LoadFromFile rebuilds a list from such a file, reading one entry per line.
 */
using SYDENOR.Tools;
using System;
using System.Collections.Generic;
using System.IO;

namespace SYDENOR.VTS
{
    public class TraceDataList
    {
        public bool IsEmpty => _traces.Count == 0;

        private ListData _traces;

        public TraceDataList()
        {
            _traces = new ListData();
        }

        public void AddTrace(string data, DictionaryData details = null)
        {
            var traceData = DataObject.Create<TraceData>();
            traceData.DataAction.Value = data;
            // The timestamp is taken in UTC at the moment the trace is added, not when it is
            // saved.
            traceData.Date.Value = Utils.DateToString(DateTime.UtcNow);

            if(details != null)
                traceData.AddDetails(details);

            _traces.Add(traceData.Data);
        }

        public void AddTrace(TraceData trace)
        {
            _traces.Add(trace.Data);
        }

        public string Serialize()
        {
            return _traces.Serialize(format: false);
        }

        public void Clear()
        {
            _traces.Clear();
        }


        public List<string> GetStringList()
        {
            var list = new List<string>();
            foreach (var trace in _traces)
            {
                // Unformatted serialization keeps each entry on a single line, which LoadFromFile
                // relies on when it reads the file back line by line.
                list.Add(trace.Serialize(false));
            }
            return list;
        }

        public static TraceDataList LoadFromFile(string filepath)
        {
            var traceDataList = new TraceDataList();
            var lines = File.ReadAllLines(filepath);
            foreach (string line in lines)
            {
                traceDataList.AddTrace(DataObject.Create<TraceData>(JsonForAbstractData.Deserialize(line)));
            }
            return traceDataList;
        }
    }
}
