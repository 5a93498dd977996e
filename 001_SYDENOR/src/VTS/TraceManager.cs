using SYDENOR.VTS.Account;
using SYDENOR.VTS.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SYDENOR.VTS
{
    /// <summary>
    /// Buffers trace events in memory, appends them to a per-session or per-licence file every
    /// minute and uploads the current file every ten minutes.
    /// </summary>
    public class TraceManager : PersistentSingleton<TraceManager>
    {
        /// <summary>
        /// Prefix for session filenames
        /// </summary>
        private const string PREFIX_SESSION = "s_";
        /// <summary>
        /// Prefix for license filenames
        /// </summary>
        private const string PREFIX_LICENCE = "l_";
        /// <summary>
        /// Relative path for log directory
        /// </summary>
        private const string FOLDER = "editor/logs";


        /// <summary>
        /// Must be set before the manager wakes: Awake starts the save and upload loops only when
        /// it is true.
        /// </summary>
        public static bool Active { get; set; } = true;

        public static string MachineID { get; set; }

        /// <summary>
        /// Complete path for trace file
        /// </summary>
        private string _filePath;
        private TraceDataList _traceList;
        private bool _stopLoop = false;

        private Coroutine _delayUpload;
        private Coroutine _delaySave;


        protected override void Awake()
        {
            base.Awake();

            // The list is created even when inactive so LogEvent never sees null.
            _traceList = new TraceDataList();

            if (!Active)
                return;

            _delayUpload = StartCoroutine(DelayAction(UploadCurrent, 600f)); // Upload every 10 minutes 
            _delaySave = StartCoroutine(DelayAction(SaveToFileCoroutine, 60f)); // Save every minutes
        }

        /// <summary>
        /// Sets the file to use for storing tracing data locally for the current session
        /// </summary>
        /// <param name="sessionGUID"></param>
        public void SetTracingSession(string sessionGUID)
        {
            if (string.IsNullOrEmpty(sessionGUID))
                return;

            string dir = Path.Combine(VTSPaths.StatsDir, FOLDER);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            _filePath = Path.Combine(dir, PREFIX_SESSION + sessionGUID + ".txt");

            Debug.Log("Session : " + sessionGUID);
        }

        /// <summary>
        /// Sets the file to use for storing tracing data locally for the current license
        /// </summary>
        /// <param name="licenceID"></param>
        public void SetTracingLicence(string licenceID)
        {
            if (string.IsNullOrEmpty(licenceID))
                return;

            string dir = Path.Combine(VTSPaths.StatsDir, FOLDER);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            _filePath = Path.Combine(dir, PREFIX_LICENCE + licenceID + ".txt");
        }

        /// <summary>
        /// With no path, SaveToFile keeps buffering in memory and UploadCurrent does nothing.
        /// </summary>
        public void ClearLicence()
        {
            _filePath = null;
        }

        /// <summary>
        /// Logs the data for an event
        /// </summary>
        /// <param name="eventKey">Event key</param>
        /// <param name="details">Event details</param>
        public void LogEvent(string eventKey, DictionaryData details = null)
        {
            // When inactive, events are not stored; in the editor they are only echoed to the
            // console.
            if (Active)
                _traceList.AddTrace(eventKey, details);
            else
            {
                if (Application.isEditor)
                {
                    if (details != null)
                        Debug.Log("Trace: " + eventKey + " " + details.Serialize(format: false));
                    else
                        Debug.Log("Trace: " + eventKey);
                }
            }
        }

        /// <summary>
        /// Uploads all trace file from the player's computer
        /// </summary>
        public static IEnumerator CheckPrevious()
        {
            string path = Path.Combine(VTSPaths.StatsDir, FOLDER);
            if (!Directory.Exists(path))
                yield break;

            var files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                yield return UploadFile(file);
            }
        }

        public delegate IEnumerator ActionCoroutine();

        /// <summary>
        /// Waits before each run, so the first save comes after 60 s and the first upload after 600
        /// s.
        /// </summary>
        private IEnumerator DelayAction(ActionCoroutine action, float second)
        {
            while (!_stopLoop)
            {
                yield return new WaitForSeconds(second);
                yield return action();
            }
        }

        public IEnumerator SaveToFileCoroutine()
        {
            SaveToFile();
            yield return null;
        }

        private void SaveToFile()
        {
            // The buffer is cleared only after a successful append; without a path events stay in
            // memory.
            if (_filePath != null && !_traceList.IsEmpty)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                File.AppendAllLines(_filePath, _traceList.GetStringList());
                _traceList.Clear();
            }
        }

        private IEnumerator UploadCurrent()
        {
            yield return UploadFile(_filePath);
        }

        /// <summary>
        /// Uploads a file with Tracing data to the server
        /// </summary>
        private static IEnumerator UploadFile(string filepath)
        {
            if (filepath == null || !File.Exists(filepath))
                yield break;

            var header = new Dictionary<string, string>();

            // The ID is taken from the file name after the two-character prefix, e.g. "s_abc.txt"
            // gives session "abc".
            string filename = Path.GetFileName(filepath).RemoveSuffix(".txt");
            bool isSession = filename.StartsWith(PREFIX_SESSION);
            string id = filename.Substring(2);

            // Files not starting with "s_" are treated as licence files.
            if (isSession)
                header.Add("session_guid", id);
            else if (MachineID != null)
            {
                header.Add("machine_id", MachineID);
                header.Add("licence_id", id);
            }
            else //Error: we are trying to upload a license trace but do not have any machine id (tracing is ON WLM but machine is not registered)
                yield break;

            var trace = TraceDataList.LoadFromFile(filepath);
            long uploadedLength = new FileInfo(filepath).Length;
            string serializedString = trace.Serialize();
            if (string.IsNullOrEmpty(serializedString))
                yield break;

            header.Add("event_data", serializedString);

            foreach (var data in VTSEngineWebApi.GetData())
            {
                header.Add(data.Key, data.Value);
            }

            VTSWebRequest request = VTSWebRequest.GetWebRequest(VTSEngineWebApi.LogEvent, null, header);
            request.UseSFToken();
            yield return request.Run();

            // The file is deleted on success or on code 4001; other errors keep it for a later
            // retry.
            if (!request.HasError)
                DeleteUploaded(filepath, uploadedLength);

            else if (request.HttpCode == 4001)
            {
                DeleteUploaded(filepath, uploadedLength);
                Utils.Log("User/Machine/License not found. File is deleted.");
            }
            else
                Utils.LogError(request.HttpCode + ": " + request.Result);
        }

        /// <summary>
        /// Removes the uploaded part of a file, keeping any events appended after it was read.
        /// </summary>
        private static void DeleteUploaded(string filepath, long uploadedLength)
        {
            if (!File.Exists(filepath))
                return;
            byte[] all = File.ReadAllBytes(filepath);
            if (all.Length <= uploadedLength)
            {
                File.Delete(filepath);
                return;
            }
            byte[] rest = new byte[all.Length - uploadedLength];
            Array.Copy(all, uploadedLength, rest, 0, rest.Length);
            File.WriteAllBytes(filepath, rest);
        }

        /// <summary>
        /// Pending events are flushed to disk before the loops stop, so the last minute is not
        /// lost.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            _stopLoop = true;
            
            if (!Active)
                return;

            SaveToFile();
            if(_delaySave != null)
                StopCoroutine(_delaySave);

            if (_delayUpload != null)
                StopCoroutine(_delayUpload);
        }
    }
}
