/*
 * Records usage traces as timestamped lines in a file for each run, kept under a category and
 * instance folder, and later uploads and deletes the files that earlier runs left behind. Init
 * creates the singleton, whose OnInit reads the instance code, removes the legacy trace folder,
 * creates the instance folder and fixes the log file path. The static log methods can be called at
 * any time, but they write to the file only once the instance exists. SaveProjectLog writes an
 * encrypted copy of a project whose texts are reduced to their lengths. SendStats starts a
 * coroutine that posts the .data files from other instance folders, then deletes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Networking;
using SYDENOR.CSV;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Net;
using Debug = UnityEngine.Debug;
using Timer = System.Timers.Timer;

namespace SYDENOR.VTS
{
    public class AppStats : PersistentSingleton<AppStats>
    {
        /// <summary>
        /// Serialized value sent as the "secret" post field with each uploaded file.
        /// </summary>
        [SerializeField]
        private string _apiSecret;

        /// <summary>
        /// Folder for the editor or player category, under VTSPaths.StatsDir; each of its
        /// subfolders belongs to one run and is scanned by SendStatsCoroutine.
        /// </summary>
        private string _logsDirForCurrentCategory;
        /// <summary>
        /// Folder for this run, named by the instance code; the sender skips it, so the file being
        /// written now is not uploaded and deleted.
        /// </summary>
        private string _logsDirForCurrentInstance;
        /// <summary>
        /// Set once per run in CreateAppLogFileName, so every line logged by this instance goes to
        /// a single file.
        /// </summary>
        private string _mainLogFile;

        public const string EDITOR_CATEOGORY = "editor";
        public const string PLAYER_CATEGORY = "player";
        public const string PROJECTS_CATEGORY = "projects";
        public const string LOG_FILES_EXTENSION = ".data";
        public const string UNITY_MACHINE_PREFIX = "Unity_";
        public const string SF_MACHINE_PREFIX = "SF_";
        /// <summary>
        /// Separates the timestamp, the log type and each content item on a line; CSVBuilder
        /// escapes each cell against it.
        /// </summary>
        public const string DATA_SEPARATOR = ";";
        /// <summary>
        /// Prefix that marks a text length taken from SSML text, e.g. "#17".
        /// </summary>
        public const string SSML_MARKER = "#";
        private bool _projectCountLogged = false;

        private string _instanceCode;
        private string _category;

        /// <summary>
        /// In the editor this returns early unless the UseAppStats option is set; without an
        /// instance, ApplyLog can still print to the console but writes nothing to a file.
        /// </summary>
        public static void Init()
        {
            //Do not init on editor
            if(Application.isEditor && !ExecOptions.IsSet(EExecOption.UseAppStats))
                return;

            PersistentSingleton<AppStats>.CreateFromPrefab().OnInit();
        }

        private void OnInit()
        {
            // The instance code has to be read first because CreateTracesDirectory names the
            // instance folder after it, and the log file name then builds on that folder.
            _instanceCode = PersistentSingleton<VTSEngine>.Instance.InstanceCode;

            DeletePreviousTracesSystemFiles();

            CreateTracesDirectory();

            CreateAppLogFileName();
        }

        private void DeletePreviousTracesSystemFiles()
        {
            //Supression de l'ancien dossier (anciennement placé au niveau main du persistant)
            string oldSystemTrace = Path.Combine(Application.persistentDataPath, "UserLogs");
            // Recursive delete, so the legacy folder goes with everything inside it.
            if (Directory.Exists(oldSystemTrace))
            {
                Directory.Delete(oldSystemTrace, true);
            }
        }
        private void CreateTracesDirectory()
        {
            // The category picks the folder and also prefixes the file name; SendStatsCoroutine
            // reads that prefix back to decide whether to encrypt.
            _category = VTSInfos.Editor ? EDITOR_CATEOGORY : PLAYER_CATEGORY;

            _logsDirForCurrentCategory = Path.Combine(VTSPaths.StatsDir, _category);
            _logsDirForCurrentInstance = Path.Combine(_logsDirForCurrentCategory, _instanceCode);

            Directory.CreateDirectory(_logsDirForCurrentInstance);
        }

        private void CreateAppLogFileName()
        {
            string dateNow = Utils.UtcNowForFile;
            // Gives e.g. "player_<stamp>.data"; the underscore after the category is what the
            // sender splits on.
            string fileName = $"{_category}_" + dateNow + LOG_FILES_EXTENSION;
            _mainLogFile = Path.Combine(_logsDirForCurrentInstance, fileName);
        }

        /// <summary>
        /// Logs on the Unity Console and in the data file
        /// </summary>
        /// <param name="logContent"></param>
        public static void LogWithConsole(string logType, params object[] logContent)
        {
            ApplyLog(logType, true, logContent);
        }

        /// <summary>
        /// Logs in the data file but not on the Unity Console, except if AppStats option is present as exec argument
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="logContent"></param>
        public static void Log(string logType, params object[] logContent)
        {
            ApplyLog(logType, false, logContent);
        }

        public static void ApplyLog(string logType, bool logToConsole, params object[] logContent)
        {
			// The console line joins the raw values with ";" and no escaping, e.g.
			// ApplyLog("Open", true, "a", 3) prints "Open;a;3".
			if(logToConsole || ExecOptions.IsSet(EExecOption.UseAppStats))
			{
	            string consoleLog = logType;
	            for (int i = 0; i < logContent.Length; i++)
	            {
	                consoleLog += DATA_SEPARATOR + logContent[i];
	            }
	            Debug.Log(consoleLog);
			}
            if (Exists)
                Instance.Log(BuildCSVFriendlyMessage(logType, logContent));
        }

        private static string BuildCSVFriendlyMessage(string logType, params object[] logContent)
        {
            // Content items must not be null, since each one is converted with ToString.
            string logEntry = CSVBuilder.MakeCellCsvFriendly(logType, DATA_SEPARATOR);

            for (int i = 0; i < logContent.Length; i++)
                logEntry += DATA_SEPARATOR + CSVBuilder.MakeCellCsvFriendly(logContent[i].ToString(), DATA_SEPARATOR);

            return logEntry;
        }

        private void Log(string log)
        {
            try
            {
                // The stored line becomes timestamp;type;item;item followed by a newline.
                log = Utils.DateNowForFile + DATA_SEPARATOR + log + "\n"; ;

                // Recreating the folder on each write covers the case where it was removed after
                // init; it does nothing when the folder exists.
                Directory.CreateDirectory(PersistentSingleton<AppStats>.Instance._logsDirForCurrentInstance);

                // AppendAllText creates the file on the first write; any IO failure is dropped
                // along with that line, and the caller is not told.
                File.AppendAllText(PersistentSingleton<AppStats>.Instance._mainLogFile, log, System.Text.Encoding.UTF8);
            }
            catch { }
        }

        public void SaveProjectLog(Project sourceProject)
        {
            // TimeSpan.Days counts whole days: after 23 hours it is 0 and the method returns,
            // after 25 hours it is 1 and the method goes on.
            DateTime lastOpenedDate = Utils.ToDateTime(sourceProject.LastOpenedDate.Value);
            if ((DateTime.Now - lastOpenedDate).Days == 0)
                return;

            // There is one file per project UniqueID in each instance folder, and the check below
            // stops it from being rewritten.
            string projectLogFile = Path.Combine(_logsDirForCurrentInstance, $"{PROJECTS_CATEGORY}_" + sourceProject.UniqueID.Value + LOG_FILES_EXTENSION);

            //no need to recopy a log for the same project
            if (File.Exists(projectLogFile))
                return;

            // The texts are rewritten in projectRef, which is built from
            // sourceProject.Data.Clone(), not in sourceProject itself.
            Project projectRef = new Project(string.Empty);
            projectRef.Create(sourceProject.Data.Clone());
            projectRef.CreateSubBinds();

            RefsCollector refs = projectRef.GetRefs(true, true, true, true, false, false, false);

            // Skill name texts are left readable; every other referenced text is replaced by its
            // length below.
            var locationSkillNames = new HashSet<TextModel>(projectRef.Skills.ConvertAll( s => s.Name));

            foreach (var refText in refs.Texts)
            {
                // Each text model maps each context to a dictionary of strings by language, and
                // every one of those strings is replaced.
                if (!locationSkillNames.Contains(refText.TextModel))
                    foreach (var contextText in refText.TextModel.Texts.Values)
                        foreach (var langText in ((DictionaryData)contextText).Values)
                        {
                            ReplaceTextByMeta((StringData)langText);
                        }

            }
            string serializedProject = projectRef.Data.Serialize(false);
            Directory.CreateDirectory(_logsDirForCurrentInstance);
            // Written encrypted, so the sender uploads these project files as they are.
            File.WriteAllText(projectLogFile, Cryptography.Encrypt(serializedProject));
        }

        private void ReplaceTextByMeta(StringData text)
        {
            // For example, "Hello" becomes "5" and "<speak>Hi</speak>" becomes "#17"; leading
            // spaces count in the length because only the test trims them.
            string length = text.Value.Length.ToString();
            if (text.Value.TrimStart().StartsWith("<speak>"))
                length = SSML_MARKER + length;
            text.Value = length;
        }

        public void SendStats()
        {
            StartCoroutine(SendStatsCoroutine());
        }
        private IEnumerator SendStatsCoroutine()
        {
            if (!Directory.Exists(_logsDirForCurrentCategory))
                yield break;

            // Outside the editor, uploading waits 15 seconds after the call.
            if(!Application.isEditor)
                yield return new WaitForSeconds(15f);

            // Computed once and shared by every file sent in this pass.
            string machineID = GetMachineID();

            foreach (var directory in Directory.GetDirectories(_logsDirForCurrentCategory))
            {
                //no need to send the stats for the current instance
                if (Path.GetFileName(directory) == _instanceCode)
                    continue;

                var files = Directory.GetFiles(directory, "*"+LOG_FILES_EXTENSION);
                foreach (var localFile in files)
                {
                    string filename = Path.GetFileName(localFile);
                    // A file name with no underscore is not sent, but it is still deleted below.
                    string[] args = filename.Split('_');
                    if (args.Length >= 2)
                    {
                        var category = args[0];

                        string fileContent = File.ReadAllText(localFile);
                        // Editor and player logs are stored as plain text and encrypted here;
                        // project files are already encrypted and go out unchanged.
                        if (category == EDITOR_CATEOGORY || category == PLAYER_CATEGORY)

                            fileContent = Cryptography.Encrypt(fileContent);

                        VTSWebRequest webRequest = VTSWebRequest.GetWebRequest("https://trace.example/api/trace");
                        webRequest.UseConsole = false;
                        webRequest.AddPostData("secret", _apiSecret);
                        webRequest.AddPostData("category", category);
                        webRequest.AddPostData("machine_id", machineID);
                        webRequest.AddPostData("file_name", filename);
                        webRequest.AddPostData("content", fileContent);

                        // Waits for each request before the next one, so files are sent one at a
                        // time.
                        yield return webRequest.Run();

                        // A failure only logs a warning; the file is deleted anyway, so it is not
                        // sent again.
                        if (webRequest.HasError)
                            Debug.LogWarning("Send log file error: " + webRequest.Result);
                        else if (Application.isEditor)
                            Debug.Log("Stats file sent: " + category + " - " + filename);
                    }

                    File.Delete(localFile);
                }

                // The whole instance folder is removed, including any files without the .data
                // extension.
                Directory.Delete(directory, true);
            }
            yield return null;
        }

        private string GetMachineID()
        {
            // The prefix is "Unity_" in the editor, "SF_" when IsUserFromSF holds, and empty
            // otherwise.
            string prefix;
            if (Application.isEditor)
                prefix = UNITY_MACHINE_PREFIX;
            else if (IsUserFromSF())
                prefix = SF_MACHINE_PREFIX;
            else
                prefix = string.Empty;

            string playerID = GetPlayerID();
            return prefix + playerID;
        }

        private bool IsUserFromSF()
        {
            // Only multi-player builds consult AccountManager; other apps never get the "SF_"
            // prefix.
            if(VTSInfos.PlayerMulti)
                return AccountManager.UserIsSF;
            else
                return false;
        }

        private string GetPlayerID()
        {
            // The ID starts as the app enum name, e.g. "<App>_<12 random chars>"; if PlayerPrefs
            // throws, only the app name is returned.
            string id = VTSInfos.App.ToString();
            try
            {

                string playerTraceID = PlayerPrefs.GetString("PlayerTracesID", null);
                // The random part is made once and saved in PlayerPrefs, so later uploads from the
                // same machine share it.
                if (string.IsNullOrEmpty(playerTraceID))
                {
                    playerTraceID = StringUtils.RandomString(12);
                    PlayerPrefs.SetString("PlayerTracesID", playerTraceID);
                }

                id += "_" + playerTraceID;
            }
            catch { }

            return id;
        }
    }
}
