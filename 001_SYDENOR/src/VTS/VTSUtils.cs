/*
 * Static helpers shared across the app. They read and write data files that may be encrypted, run
 * file-system actions that turn common IO exceptions into localized error dialogs, and choose the
 * app language. Others build unique project folders and names, handle undo/redo shortcuts, and
 * help with logging, temp files and help links. Whether data is encrypted is inferred from its
 * first character by IsDataEncrypted, which the read and write helpers all rely on.
 */
using SYDENOR.Localization;
using SYDENOR.ProcessManagement;
using SYDENOR.UndoRedo;
using SYDENOR.ZIP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

namespace SYDENOR.VTS
{
    public static class VTSUtils
    {
        private const string TMP_FILE_PREFIX = "_tmp_";

        #region Files IO

        /// <summary>
        /// Walks every *.data file under directory, recursively. A cancel request stops before the
        /// next file and leaves the rest unchanged; files that are already encrypted are left
        /// untouched.
        /// </summary>
        public static void EncryptDataFiles(string directory, ProcessInfo processInfo = null)
        {
            // Used when saving the app settings file
            // make sure that this.data and all subfolders' data are encrypted
            foreach (string file in Directory.GetFiles(directory, "*.data", SearchOption.AllDirectories))
            {
                if (processInfo != null && processInfo.Canceled)
                {
                    break;
                }
                VTSUtils.EncryptDataFile(file);
            }
        }

        public static void EncryptDataFile(string file)
        {
            string content = File.ReadAllText(file);
            if (!IsDataEncrypted(content))
            {
                File.WriteAllText(file, Cryptography.Encrypt(content));
            }
        }

        /// <summary>
        /// Writes the serialized object, encrypted when asked, overwriting any existing file.
        /// </summary>
        public static void SerializeToFile(string path, DataObject dataObject, bool encrypt)
        {
            string json = dataObject.Serialize();
            if (encrypt)
            {
                json = Cryptography.Encrypt(json);
            }
            File.WriteAllText(path, json);
        }

        public static string ReadDecryptedDataFile(string file)
        {
            return EnsureDataIsDecrypted(File.ReadAllText(file));
        }

        /// <summary>
        /// Plain JSON passes through unchanged; anything else is decrypted.
        /// </summary>
        public static string EnsureDataIsDecrypted(string str)
        {
            if (!IsDataEncrypted(str))
            {
                return str;
            }
            else
            {
                return Cryptography.Decrypt(str);
            }
        }

        public static string EnsureDataIsEncrypted(string str)
        {
            if (!IsDataEncrypted(str))
            {
                return Cryptography.Encrypt(str);
            }
            else
            {
                return str;
            }
        }

        // Checking whether the first character is not an accolade is very fast.
        // We want ASCII chars to be encrypted as well because we want the user to be consistant when saving his files,
        // we don't want him to be allowed to save ASCII files that cannot be read back or files that are not encrypted.
        public static bool IsDataEncrypted(string json)
        {
            // Plain data is recognized only by a leading '{' or '[', and the empty string counts
            // as not encrypted. Example: "[1]" is plain, but text starting with a space before '{'
            // is taken as encrypted and would be decrypted.
            return json.Length > 0 && json[0] != '{' && json[0] != '[';
        }

        public static string ImportFilesMessage(string messageKey, string extension)
        {
            return ImportFilesMessage(messageKey, new string[] { extension });
        }

        /// <summary>
        /// Builds the localized message. When extensions are given, it adds a line listing them
        /// without leading dots, so [".png", "jpg"] gives the format label followed by "png, jpg".
        /// </summary>
        public static string ImportFilesMessage(string messageKey, string[] extensions)
        {
            StringBuilder message = new StringBuilder();
            message.Append(Loc.Get(messageKey));

            if (extensions.Length > 0)
            {
                message.Append('\n');
                message.Append(Loc.Get("FileBrowser_Info_AvailableFormats"));
                message.Append(" ");
                for (int i = 0; i < extensions.Length; i++)
                {
                    if (i > 0)
                    {
                        message.Append(", ");
                    }
                    string ext = extensions[i];
                    message.Append(ext.StartsWith(".") ? ext.Substring(1) : ext);
                }
            }

            return message.ToString();
        }

        #endregion

        #region TryExecute

        /// <summary>
        /// Coroutine form: runs the action through processInfo.RunWithHandler with IO errors
        /// captured, then shows the stored error once the run has finished.
        /// </summary>
        public static IEnumerator ExecuteFileOrFolderCommand(System.Action<ProcessInfo> actionToExecute, ProcessInfo processInfo)
        {
            yield return processInfo.RunWithHandler((p) =>
            {
                TryFileSystemCommand(() =>
                {
                    actionToExecute(processInfo);
                },
                p);
            });

            if (processInfo.HasError)
                UIDialog.ShowNotLoc(processInfo.Error).SetErrorIcon();
        }

        public static bool ExecuteFileOrFolderCommand(System.Action actionToExecute)
        {
            // This ProcessInfo only carries the error message.
            ProcessInfo info = new ProcessInfo(null);
            if (TryFileSystemCommand(actionToExecute, info))
            {
                return true;
            }
            UIDialog.ShowNotLoc(info.Error).SetErrorIcon();
            return false;
        }

        /// <summary>
        /// Returns true when the action completes. On failure, processInfo.Error receives a
        /// localized message chosen by exception type and the details are logged; exceptions are
        /// not rethrown.
        /// </summary>
        public static bool TryFileSystemCommand(System.Action actionToExecute, ProcessInfo processInfo)
        {
            string key = null;
            string stackTrace = null;
            try
            {
                actionToExecute();
            }
            catch (UnauthorizedAccessException e)
            {
                // Remark: Providing no access to a folder or file is the most common reason for this exception.
                key = "UnauthorizedAccess_Message";
                stackTrace = e.Message;
            }
            catch (DirectoryNotFoundException e)
            {
                key = "FolderNotFound_Message";
                stackTrace = e.Message;
            }
            catch (FileNotFoundException e)
            {
                key = "FileNotFound_Message";
                stackTrace = e.Message;
            }
            catch (IOException e)
            {
                // DirectoryNotFoundException and FileNotFoundException derive from IOException, so
                // they must be caught above it. Any other IOException is reported with the
                // sharing-violation message.
                key = "SharingViolation_Message";
                stackTrace = e.Message;
            }
            catch (Exception e)
            {
                key = "GenericError_Message";
                // Only the generic case logs the stack trace as well.
                stackTrace = e.Message + e.StackTrace;
            }

            bool success = string.IsNullOrEmpty(key);
            if (!success)
            {
                processInfo.Error = Loc.Get(key);
                Utils.LogError(processInfo.Error + "\n" + stackTrace);
            }
            return success;
        }

        #endregion

        /// <summary>
        /// Tries, in order, the requested language, its root key, the system language, that
        /// language's root key and the default, keeping the first valid one. The default is used
        /// even when it isn't valid.
        /// </summary>
        public static void TrySetApplicationLanguage(string language, string defaultLanguage)
        {
            string systemLanguage = Utils.SystemLanguageCode;

            string[] languages = new string[]
            {
                language,
                VTSLanguages.GetRootKey(language),
                systemLanguage,
                VTSLanguages.GetRootKey(systemLanguage),
                defaultLanguage
            };

            int i = 0;
            // Validity is checked before the bound, but i never passes the last index because it
            // only increments while below it.
            while (!VTSLanguages.IsValidAppLanguage(languages[i]) && i < languages.Length - 1)
            {
                ++i;
            }

            PersistentSingleton<LocalizationManager>.Instance.SetLanguage("APP", languages[i]);
        }

        /// <summary>
        /// Builds a folder path from the current time to the second, moving one second ahead until
        /// no directory with that name exists. The folder itself isn't created.
        /// </summary>
        public static string GetNewProjectDir(string parentDirectory)
        {
            DateTime dateTime = DateTime.Now;
            TimeSpan span = new TimeSpan(0, 0, 0, 1, 0);
            string path;

            do
            {
                path = Path.Combine(parentDirectory, dateTime.ToString("VTS_yy-MM-dd_HH-mm-ss"));
                dateTime += span;
                // We add 1s to create a new path in case the current one already exists
            } while (Directory.Exists(path));

            return path;
        }

        public static void CheckUndoRedoInputs(UndoManager undoManager)
        {
            // Only reacts while shortcuts are active, the command modifier is held and no button
            // is pressed; Z undoes and Y redoes.
            if (ShortcutManager.Active && ShortcutManager.CommandPressed && !PersistentSingleton<InputManager>.Instance.ButtonPressed())
            {
                // Deselecting a focused ObservableInput ends its edit before the undo or redo
                // runs.
                void forceInputFieldEndEdit()
                {
                    GameObject currentSelectedGo = EventSystem.current.currentSelectedGameObject;
                    if (currentSelectedGo != null && currentSelectedGo.HasComponent<ObservableInput>())
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                }

                if (Input.GetKeyDown(KeyCode.Z))
                {
                    forceInputFieldEndEdit();
                    undoManager.Undo();
                }
                else if (Input.GetKeyDown(KeyCode.Y))
                {
                    forceInputFieldEndEdit();
                    undoManager.Redo();
                }
            }
        }

        /// <summary>
        /// Returns null when name is empty or not in usedNames; otherwise returns the next free
        /// "Base (n)" variant.
        /// </summary>
        public static string CheckName(string name, HashSet<string> usedNames)
        {
            if (string.IsNullOrEmpty(name) || !usedNames.Contains(name))
            {
                return null;
            }

            // Split the current name ("Name (2)") in the base name ("Name") and the count (2)
            int indexOpenParenthesis = name.LastIndexOf('(');
            // A trailing "(n)" is split off and counting resumes at n; otherwise " (" is appended
            // and counting starts at 1. Example: "Name (2)" with "Name (3)" also used gives "Name
            // (4)", and "A (x)" gives "A (x) (1)".
            int count = 1;
            string basename = name + " (";
            if (indexOpenParenthesis != -1 && name[name.Length - 1] == ')')
            {
                if (int.TryParse(name.Substring(indexOpenParenthesis + 1, name.Length - indexOpenParenthesis - 2), out int value))
                {
                    count = value;
                    basename = name.Substring(0, indexOpenParenthesis + 1);
                }
            }

            // Find a name that doesn't exist yet
            string newName;
            do
            {
                newName = basename + count + ")";
                ++count;
            } while (usedNames.Contains(newName));

            return newName;
        }

        public static string FormattedText(string localizationKey, params object[] textArgs)
        {
            string text = Loc.Get(localizationKey);
            // string.Format runs only with arguments and non-empty text, so braces in a message
            // used without arguments are kept as they are.
            if (!string.IsNullOrEmpty(text) && textArgs.Length > 0)
            {
                text = string.Format(text, textArgs);
            }
            return text;
        }

        public static ProjectInfo ExtractProjectInfoFromZip(string archivePath, string finalProjectPath)
        {
            // Reads only ProjectInfo.data from the archive; a missing or empty entry shows an
            // error dialog and returns null.
            string fileContent = CSharpZipLibHelper.ExtractZipTempFile(archivePath, "ProjectInfo.data", null);
            if (string.IsNullOrEmpty(fileContent))
            {
                UIDialog.Show("DataContentVTSError_Message");
                return null;
            }

            ProjectInfo info = new ProjectInfo();
            info.LoadFromText(fileContent, finalProjectPath);
            return info;
        }

        public static void LogEncrypted(string header, string content)
        {
            // Content is encrypted in built players and logged as plain text in the editor.
            if (!Application.isEditor)
            {
                content = Cryptography.Encrypt(content);
            }
            Debug.Log(header + "\n" + content);
        }

        public static bool IsNorviLinMail(string email)
        {
            // Case-insensitive check of the address's domain suffix.
            return email.ToLower().EndsWith("@vendor.example");
        }

        public static void OpenDoc(string postKey)
        {
            AppStats.Log("OpenDoc", postKey);
            Utils.OpenUrlWithLangParam("https://docs.vendor.example/documentation/vts_5/" + postKey);
        }

        /// <summary>
        /// Creates the temp folder if needed, writes the file as UTF-8 and passes the path to
        /// Process.Start to open it.
        /// </summary>
        public static string WriteTmpFile(string filename, string content)
        {
            string path = GetTmpFile(filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content, Encoding.UTF8);
            Debug.Log("TMP file created:\n" + path);
            Process.Start(path);
            return path;
        }

        public static string GetTmpFile(string filename)
        {
            return Path.Combine(VTSPaths.VtsTempDir, filename);
        }

        /// <summary>
        /// Builds the release-note address from the version. Example: "5.2.0" gives the base
        /// address plus "v5.2", "5.2.1" adds "v5.2.1", and a version without a dot keeps the base
        /// address.
        /// </summary>
        public static string GetSpecificVersionReleaseNoteURL(string version)
        {
            string[] splits = version.Split('.');
            string url = "https://docs.vendor.example/documentation/vts_release_note/"; // Backup URL
            if (splits.Length >= 2)
            {
                url += "v";
                url += splits[0] + "." + splits[1];
                if (splits.Length >= 3 && splits[2] != "0")
                {
                    url += "." + splits[2];
                }
            }

            return url;
        }

        public static string GetDailyCode(string prefix)
        {
            // The code is lower-cased and is logged only when the LogDailyCodes option is set.
            string ans = Utils.GetDailyCode(prefix).ToLower();

            if (ExecOptions.IsSet(EExecOption.LogDailyCodes))
                Utils.Log($"[DailyCode] {prefix}: {ans}");

            return ans;
        }
    }
}
