/*
 * Lets the app pick files, a save location or a folder through an external console helper while a
 * black overlay blocks the Unity UI. FileBrowser.Create returns the persistent FileBrowserWin
 * singleton and sets its InstanceKey, which names the slot for the last-used directory. A
 * selection call runs Init on the calling thread, then a worker thread runs the helper and stores
 * its output lines in _result, or the exception in _error. Update on the main thread polls those
 * fields, invokes the callback and calls Unlock, which fades the overlay and clears the state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SYDENOR;
using SYDENOR.Localization;

namespace SYDENOR.InAppFileBrowser
{
    public class FileBrowser
    {
        /// <summary>
        /// When true, Create gives every caller the shared key _GlobalPath_, so all browsers
        /// remember and reopen one common directory instead of one per key.
        /// </summary>
        public static ObservableBool SinglePath { get; } = new ObservableBool();

        public static IFileBrowser Create(string instanceKey = null, string message = null)
        {
            // The key is set on the single shared instance, so it applies to whichever selection
            // call comes next. A null key turns off both history lookup and history saving.
            PersistentSingleton<FileBrowserWin>.Instance.InstanceKey = SinglePath.Value ? "_GlobalPath_" : instanceKey;
            return PersistentSingleton<FileBrowserWin>.Instance;
        }
    }

    public class FileBrowserWin : PersistentSingleton<FileBrowserWin>, IFileBrowser
    {
        public string FileBrowserPath { get; set; }
        public string InstanceKey { get; internal set; }

        /// <summary>
        /// Holds the running helper only while SelectItems waits on its output.
        /// </summary>
        private System.Diagnostics.Process _process;
        private CanvasGroup _lockImage;
        private Action<List<string>> _callback;
        /// <summary>
        /// _result and _error are written on the worker thread and read by Update. Either one
        /// becoming non-null signals that the selection has finished.
        /// </summary>
        private List<string> _result;
        private string _error;
        private string _dataFile;
        /// <summary>
        /// Maps instance keys to the last directory used. It is wrapped by _dataRoot so that
        /// changes are written to _dataFile.
        /// </summary>
        private DictionaryData _historicPathDic;
        private DataRoot _dataRoot;

        protected override void Awake()
        {
            base.Awake();
            
            // The overlay is parented under the container passed to Lock. LevelLoaded drops the
            // reference on each scene load, so the next Lock builds a fresh overlay.
            SceneManager.sceneLoaded += LevelLoaded;
            
            var binariesPath = $"{Application.dataPath}/Libs/";
            // Resolves the helper as <dataPath>/Libs/<platform
            // name>/FileBrowser/ConsoleFileBrowser.exe. SelectItems throws if this path is null or
            // the file is absent.
            FileBrowserPath = Path.Combine(binariesPath, Utils.GetRuntimePlatformName(Application.platform), "FileBrowser/ConsoleFileBrowser.exe");
        }

        private void LevelLoaded(Scene arg0, LoadSceneMode arg1)
        {
            _lockImage = null;
        }

        private void Init(GameObject container, Action<List<string>> callback)
        {
            try
            {
                Lock(container);
                _callback = callback;
                _result = null;
                _error = null;

                var dataPath = Path.Combine(Application.persistentDataPath, "FileBrowserData");
                Directory.CreateDirectory(dataPath);
                _dataFile = Path.Combine(dataPath, "FileBrowser.data");

                if (File.Exists(_dataFile))
                {
                    try
                    {
                        // A file that fails to parse is logged and leaves _historicPathDic
                        // unchanged: null on first use, or the dictionary from an earlier call.
                        _historicPathDic = (DictionaryData) DataFactory.CreateFromJson(File.ReadAllText(_dataFile, Encoding.UTF8));
                    }
                    catch (Exception e)
                    {
                        Utils.LogError(e.ToString());
                    }
                }

                var delete = false;

                // Any entry with a null value marks the whole stored history as unusable.
                if (_historicPathDic != null)
                    foreach (var p in _historicPathDic)
                        if (p.Value == null) delete = true;

                // A missing, unparsable or null-containing history is discarded: the file is
                // deleted and an empty dictionary takes its place.
                if (_historicPathDic == null || delete)
                {
                    FileUtils.DeleteFileIfExists(_dataFile);
                    _historicPathDic = new DictionaryData();
                }

                // A new DataRoot is built on every Init, and Data_OnAnyChange rewrites the data
                // file whenever it reports a change.
                _dataRoot = new DataRoot(_historicPathDic);
                _dataRoot.OnAnyChange += Data_OnAnyChange;
            }
            catch (Exception e)
            {
                Utils.LogError(e.ToString());
            }
        }

        private void Lock(GameObject container)
        {
            // Builds the overlay once per scene. It adds a child Canvas with a GraphicRaycaster
            // under the container, holding a full-size black Image whose CanvasGroup blocks
            // raycasts to the UI beneath. If no overlay exists and the container is null, nothing
            // is locked.
            if (_lockImage == null && container != null)
            {
                var canvasGo = new GameObject("Canvas", typeof(Canvas));
                container.transform.AddChildNormalized(canvasGo);
                var canvas = canvasGo.GetComponent<Canvas>();
                canvas.gameObject.AddComponent<GraphicRaycaster>();
                canvas.transform.FitParentRect();
                
                _lockImage = new GameObject("FileBrowserLock").AddComponent<Image>().gameObject.AddComponent<CanvasGroup>();
                _lockImage.blocksRaycasts = true;
                _lockImage.GetComponent<Image>().color = Color.black;
                
                canvasGo.transform.AddChildNormalized(_lockImage);
                _lockImage.transform.FitParentRect();
            }

            if (_lockImage != null)
            {
                // The overlay starts transparent and fades to 0.8 opacity over 0.35 seconds, while
                // raycasts are blocked at once.
                _lockImage.alpha = 0;
                _lockImage.blocksRaycasts = true;
                Tweener.Begin(_lockImage.gameObject, 0.35f).Opacity(0.8f);
            }
        }
        
        private void Unlock()
        {
            if (_lockImage != null)
            {
                // Fades only when the overlay is visible or blocking. Raycasts stay blocked until
                // the hide tween's callback runs.
                if (_lockImage.blocksRaycasts || _lockImage.alpha > 0)
                {
                    _lockImage.alpha = 0.8f;
                    Tweener.Begin(_lockImage.gameObject, 0.35f).Hidden().SetCallback(() => { _lockImage.blocksRaycasts = false; });
                }
            }

            // Clearing these fields stops Update from firing the callback again on the next frame.
            _result = null;
            _callback = null;
            _error = null;
        }

        public IFileBrowser SelectFiles(Action<List<string>> callback, GameObject container, bool multiselection = false, string extension = null, string initialDirectory = null)
        {
            // A single extension becomes a one-item list. A null extension becomes a list holding
            // null, which FormatExtension turns into the all-files filter (*.*)|*.*.
            return InvokeSelectFilePath(callback, container, EFileBrowserType.SelectFiles, initialDirectory, new List<string> { extension }, multiselection);
        }
        
        public IFileBrowser SelectFiles(Action<List<string>> callback, GameObject container, bool multiselection, IEnumerable<string> extensions, string initialDirectory = null)
        {
            return InvokeSelectFilePath(callback, container, EFileBrowserType.SelectFiles, initialDirectory, extensions, multiselection);
        }

        public IFileBrowser SaveAs(Action<List<string>> callback, GameObject container, string initialfileName = null, IEnumerable<string> extensions = null, string initialDirectory = null)
        {
            return InvokeSelectFilePath(callback, container, EFileBrowserType.SaveAs, initialDirectory, extensions, false, initialfileName);
        }

        public IFileBrowser SelectFolder(Action<string> callback, GameObject container, string initialDirectory = null)
        {
            // Adapts the list callback: it passes the first path, or null when the helper returned
            // nothing.
            return InvokeSelectFilePath(paths =>
            {
                if (paths != null && paths.Count > 0)
                    callback(paths[0]);
                else
                    callback(null);
            }, container, EFileBrowserType.SelectFolder, initialDirectory);
        }

        /// <summary>
        /// Returns at once. The callback runs later from Update, once the worker thread has set
        /// _result, or _error when the helper failed.
        /// </summary>
        public IFileBrowser InvokeSelectFilePath(Action<List<string>> callback, GameObject container, EFileBrowserType fileBrowserType, string initialDirectory = null, IEnumerable<string> extensions = null, bool multiselection = false, string initialfileName = null)
        {
            // Runs on the caller's thread before the worker starts, so the overlay and history
            // exist before GetInitialDirectory reads _historicPathDic.
            Init(container, callback);
            
            new Thread(() =>
            {
                try
                {
                    var formattedExtension = string.Empty;

                    if (fileBrowserType != EFileBrowserType.SelectFolder)
                        formattedExtension = FormatExtension(extensions);
                    
                    var initDir = GetInitialDirectory(initialDirectory);
                    var arguments = string.Empty;

                    switch (fileBrowserType)
                    {
                        case EFileBrowserType.SelectFiles:
                            // The arguments are a mode letter (f, sa or d) and the Enquote'd start
                            // directory. File selection adds 1 or 0 for multiselection; save-as
                            // adds the Enquote'd file name, or an empty quoted pair.
                            arguments = $"f {initDir.Enquote()}";
                            arguments += multiselection ? " 1" : " 0";
                            break;
                        case EFileBrowserType.SaveAs:
                            arguments = $"sa {initDir.Enquote()}";
                            arguments += !string.IsNullOrEmpty(initialfileName) ? ($" {initialfileName.Enquote()}") : (" \"\"");
                            break;
                        case EFileBrowserType.SelectFolder:
                            arguments = $"d {initDir.Enquote()}";
                            break;
                    }
                    
                    if(!string.IsNullOrEmpty(formattedExtension))
                    {
                        // {1} interpolates the constant 1, so a .txt selection ends with the
                        // Enquote'd (*.txt)|*.txt followed by 1. Folder mode never gets a filter,
                        // because formattedExtension stays empty.
                        arguments += $" {formattedExtension.Enquote()} {1}";
                    }

                    // Blocks this worker thread until the helper exits.
                    _result = SelectItems(arguments);

                    // History is saved only when both the first path and the key are non-empty.
                    // For files the parent directory is stored, so C:\Docs\a.txt stores C:\Docs;
                    // for folders the folder itself is stored.
                    if (_result != null && _result.Count > 0 && !string.IsNullOrEmpty(_result[0]) && !string.IsNullOrEmpty(InstanceKey))
                    {
                        if (fileBrowserType != EFileBrowserType.SelectFolder)
                        {
                            var directoryPath = new FileInfo(_result[0]).Directory?.ToString();

                            if (!string.IsNullOrEmpty(directoryPath))
                                _historicPathDic[InstanceKey] = new StringData(directoryPath);
                        }
                        else if (!string.IsNullOrEmpty(_result[0]))
                        {
                            _historicPathDic[InstanceKey] = new StringData(_result[0]);
                        }
                    }
                    else if (_result == null)
                    {
                        _result = new List<string>();
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a missing helper, is reported through _error. Update
                    // then logs it and still runs the callback with an empty list.
                    _error = e.ToString();
                }
            }).Start();

            return this;
        }

        private void Update()
        {
            // Runs every frame but fires only once per selection, because Unlock clears both
            // fields.
            if (_result != null || _error != null)
            {
                if (_error != null)
                    Utils.LogError(_error);

                if (_callback != null)
                {
                    try
                    {
                        // A null _result, as after an error, reaches the callback as an empty
                        // list. Exceptions from the callback are logged so Unlock still runs.
                        _callback(_result ?? new List<string>());
                    }
                    catch (Exception e)
                    {
                        Utils.LogError(e.ToString());
                    }
                }

                Unlock();
            }
        }

        protected override void OnDestroy()
        {
            SceneManager.sceneLoaded -= LevelLoaded;
            // Releases any helper handle before the singleton goes away.
            KillFileBrowser();
            base.OnDestroy();
        }

        private void Data_OnAnyChange(AbstractData rootData)
        {
            // Rewrites the whole file on every change, using the path set by the latest Init.
            File.WriteAllText(_dataFile, rootData.Serialize(true), Encoding.UTF8);
        }

        private string FormatExtension(IEnumerable<string> extensions)
        {
            // Builds a description|pattern pair. The first extension starts both halves, and null
            // or empty becomes .*. Later extensions are appended with commas in the description
            // and semicolons in the pattern, so .png and .jpg give (*.png,*.jpg)|*.png;*.jpg. A
            // null or empty list gives (*.*)|*.*.
            var filter = "(*.*)";
            var extension = "*.*";

            if (extensions != null)
            {
                var first = true;

                foreach (var e in extensions)
                {
                    if (first)
                    {
                        first = false;
                        
                        var ext = string.IsNullOrEmpty(e) ? ".*" : e;
                        
                        filter = $"(*{ext}";
                        extension = $"*{ext}";
                    }
                    else
                    {
                        filter += $",*{e}";
                        extension += $";*{e}";
                    }
                }

                // The closing parenthesis is added only when the loop opened one, since the
                // default filter already has its own.
                if (!first)
                    filter += ")";
            }

            return $"{filter}|{extension}";
        }

        private string GetInitialDirectory(string initialDirectory)
        {
            var dir = initialDirectory;

            // A remembered directory for the current key takes priority over the caller's
            // initialDirectory.
            if (InstanceKey != null)
            {
                if (_historicPathDic.ContainsKey(InstanceKey) && _historicPathDic[InstanceKey] is StringData pathData)
                {
                    if (!string.IsNullOrEmpty(pathData.Value))
                        dir = pathData.Value;
                }
            }

            // If it's still empty or there's only a backslash (so just a drive selection), we default to My Documents
            if (string.IsNullOrEmpty(dir) || dir.EndsWith(@"\"))
                dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            // CanRead tests by creating a file, so a directory the app cannot write to also falls
            // back to My Documents.
            if (!CanRead(dir))
                dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            return dir;
        }

        private List<string> SelectItems(string arguments)
        {
            var output = string.Empty;

            if (this.FileBrowserPath == null)
                throw new Exception("The property FileBrowserPath cannot be null. Set it before using this ExternalWindowsFileBrowser.");
            else if (!File.Exists(this.FileBrowserPath))
                throw new Exception(this.FileBrowserPath + " cannot be found");

            // The helper runs hidden and without the shell, with both output streams redirected as
            // UTF-8 so non-ASCII paths survive.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(this.FileBrowserPath);
            startInfo.Arguments = arguments;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.StandardOutputEncoding = new UTF8Encoding();
            startInfo.StandardErrorEncoding = new UTF8Encoding();


            _process = System.Diagnostics.Process.Start(startInfo);
            _process.Exited += ForcedExit;
            using (StreamReader reader = _process.StandardOutput)
            {
                // ReadToEnd returns only when the helper closes its output, which keeps this call
                // waiting until the user finishes.
                output = reader.ReadToEnd();
            }

            using (StreamReader errorReader = _process.StandardError)
            {
                // Standard error is read to the end and discarded.
                errorReader.ReadToEnd();
            }
            _process.Dispose();
            _process = null;

            List<string> selection = new List<string>();
            // Each non-empty output line is one selected path, and empty output gives an empty
            // list.
            using (StringReader lineReader = new StringReader(output))
            {
                string line = null;
                while ((line = lineReader.ReadLine()) != null)
                {
                    if (!string.IsNullOrEmpty(line))
                        selection.Add(line);
                }
            }

            return selection;
        }

        /// <summary>
        /// Handles the process Exited event by releasing the handle and removing the overlay.
        /// </summary>
        private void ForcedExit(object sender, EventArgs e)
        {
            _process.Dispose();
            _process = null;
            Unlock();
        }

        public void KillFileBrowser()
        {
            // Releases the process handle if one is held; OnDestroy calls this.
            if (_process != null)
            {
                _process.Dispose();
                _process = null;
            }
        }

        public static bool CanRead(string path)
        {
            try
            {
                // Creates a randomly named file in path with DeleteOnClose, so the file is removed
                // when the using block ends. Any exception, including one from a null or missing
                // path, makes the method return false.
                using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
