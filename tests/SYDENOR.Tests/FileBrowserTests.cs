using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using SYDENOR.InAppFileBrowser;
using UnityEngine;
using Xunit;

namespace SYDENOR.Tests
{
    /// <summary>
    /// FileBrowserWin against a shell script standing in for ConsoleFileBrowser.exe: the script
    /// writes the arguments it got, one a line, to args.txt and prints output.txt. Runs in the
    /// start's collection, apart from other users of the frame loop and Application's folders.
    /// </summary>
    [Collection("Start")]
    public class FileBrowserTests : IDisposable
    {
        private readonly string _folder;
        private readonly string _argumentsFile;
        private readonly string _outputFile;
        private readonly FileBrowserWin _browser;

        public FileBrowserTests()
        {
            // Each test instance gets its own folder, so Dispose can delete the whole tree.
            _folder = Path.Combine(Path.GetTempPath(), "FileBrowserTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            _argumentsFile = Path.Combine(_folder, "args.txt");
            _outputFile = Path.Combine(_folder, "output.txt");

            var script = Path.Combine(_folder, "ConsoleFileBrowser.sh");
            // printf writes every argument on its own line, an empty argument included, which
            // GetArguments relies on.
            File.WriteAllText(script, $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{_argumentsFile}'\ncat '{_outputFile}'\n");
            if (!OperatingSystem.IsWindows())
            {
                // The script is started directly, so it must be executable.
                File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }

            // The history file then lands inside the test folder.
            Application.persistentDataPath = Path.Combine(_folder, "persistent");
            Directory.CreateDirectory(Application.persistentDataPath);

            // The browser is a shared singleton, so each test sets the program path again.
            _browser = PersistentSingleton<FileBrowserWin>.Instance;
            _browser.FileBrowserPath = script;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SelectFiles_GivesPrintedPathsAndRemembersTheFolder()
        {
            var pictures = Path.Combine(_folder, "pictures");
            Directory.CreateDirectory(pictures);
            File.WriteAllText(_outputFile, $"{pictures}/a.png\n{pictures}/b.png\n", Encoding.UTF8);

            var selection = Select(FileBrowser.Create("images"), (browser, callback) => browser.SelectFiles(callback, null, true, ".png"),
                () => ReadRemembered("images") != null);

            Assert.Equal(new[] { $"{pictures}/a.png", $"{pictures}/b.png" }, selection);
            Assert.Equal(pictures, ReadRemembered("images"));
            // The second argument is the start folder, which differs between runs, so it is taken
            // from the arguments themselves.
            Assert.Equal(new[] { "f", GetArguments()[1], "1", "(*.png)|*.png", "1" }, GetArguments());

            // The next call for the same key starts in the remembered folder; an empty line is an
            // empty selection.
            File.WriteAllText(_outputFile, "\n", Encoding.UTF8);

            selection = Select(FileBrowser.Create("images"), (browser, callback) => browser.SelectFiles(callback, null), null);

            Assert.Empty(selection);
            Assert.Equal(pictures, GetArguments()[1]);
        }

        [Fact]
        public void SaveAs_WithoutSuggestedName_KeepsTheFilterInItsPlace()
        {
            File.WriteAllText(_outputFile, "\n", Encoding.UTF8);

            Select(FileBrowser.Create(null), (browser, callback) => browser.SaveAs(callback, null, null, new[] { ".txt", ".csv" }), null);

            var arguments = GetArguments();
            // Without a suggested name an empty argument holds its place, so the filter stays
            // fourth.
            Assert.Equal(new[] { "sa", arguments[1], "", "(*.txt,*.csv)|*.txt;*.csv", "1" }, arguments);
        }

        [Fact]
        public void HelperNotStarted_EndsTheCallAndKeepsTheRememberedFolders()
        {
            var history = new DictionaryData();
            history.Add("images", _folder);
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
            File.WriteAllText(DataFile, history.Serialize(), Encoding.UTF8);
            // The program cannot be started at this path.
            _browser.FileBrowserPath = Path.Combine(_folder, "missing.exe");

            // The callback must still run, with an empty list, and the history already on disk
            // must stay.
            Assert.Empty(Select(FileBrowser.Create("images"), (browser, callback) => browser.SelectFiles(callback, null), null));
            Assert.Equal(_folder, ReadRemembered("images"));
        }

        /// <summary>
        /// Starts a selection and runs frames until its callback ran. A history write is waited for
        /// before the first frame, since Update hands the result over as soon as the worker sets it.
        /// </summary>
        private List<string> Select(IFileBrowser browser, Action<IFileBrowser, Action<List<string>>> start, Func<bool> historyWritten)
        {
            List<string> selection = null;
            start(browser, paths => selection = paths);

            // Both loops share one ten-second budget.
            var timeout = DateTime.UtcNow.AddSeconds(10);

            while (historyWritten != null && !historyWritten() && DateTime.UtcNow < timeout)
            {
                Thread.Sleep(10);
            }

            while (selection == null && DateTime.UtcNow < timeout)
            {
                // Each frame runs Update, which hands a finished result to the callback.
                FrameLoop.RunFrame();
                Thread.Sleep(10);
            }

            // A null selection means the time ran out before the callback ran.
            Assert.NotNull(selection);
            return selection;
        }

        private string[] GetArguments()
        {
            // Trimming only the final newline avoids an empty last entry while keeping empty
            // arguments in the middle.
            return File.ReadAllText(_argumentsFile).TrimEnd('\n').Split('\n');
        }

        private static string DataFile
        {
            get { return Path.Combine(Application.persistentDataPath, "FileBrowserData", "FileBrowser.data"); }
        }

        private static string ReadRemembered(string instanceKey)
        {
            try
            {
                var history = (DictionaryData)DataFactory.CreateFromJson(File.ReadAllText(DataFile, Encoding.UTF8));
                return history.ContainsKey(instanceKey) ? ((StringData)history[instanceKey]).Value : null;
            }
            catch (Exception)
            {
                // Not written yet, or being written.
                return null;
            }
        }
    }
}
