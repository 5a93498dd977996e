/*
 * Command-line helper that shows a Windows open-file, folder or save-as dialog and prints the
 * chosen path or paths to standard output. Main reads the mode and options from args, sets up the
 * matching dialog on a MainWindow, makes sure a console exists, then runs a WPF Application on
 * that window, which blocks until the application loop ends. It then waits for the window's
 * isFinished flag and writes FileName or FileNames. The finally block closes the window, hides the
 * console and exits with code 0, and any exception is swallowed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using FileBrowserExclusive.UI;
using Microsoft.Win32;

namespace ConsoleFileBrowser
{
    class Program
    {
        /// <summary>
        /// Creates a new console when the process has none, for example when it is started without
        /// a parent console.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        public static Application WinApp { get; private set; }
        public static MainWindow mainWindow { get; private set; }

        /// <summary>
        /// WPF windows and the common dialogs need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {

                // UTF-8 output keeps non-ASCII paths intact for the process that reads them.
                Console.OutputEncoding = new UTF8Encoding();

                mainWindow = new MainWindow();

                // Arg 1 selects the mode ("f", "d" or "sa") and defaults to "f" when no arguments
                // are given.
                string selectedMode = args.Length == 0 ? "f" : args[0];
                string initialDirectory = args.Length > 1
                    ? args[1].Replace(@"\\", @"\")  //By default, converts double \\ in absolute paths to only one \ 
                    : $@"c:\";                      //The conversion made is strictly necessary only on Windows Terminal
                // A path that does not exist falls back to c:\ instead of failing.
                if (!Directory.Exists(initialDirectory))
                {
                    initialDirectory = @"c:\";
                }

                // An unrecognised mode leaves no dialog configured on mainWindow.
                switch (selectedMode)
                {
                    case "f":   //Open File
                        {
                            mainWindow.Mode = DialogSettings.Mode.OpenFile;
                            mainWindow.OpenFD = new OpenFileDialog();
                            mainWindow.OpenFD.InitialDirectory = initialDirectory;
                            // Any third argument other than "0" turns multiselect on, so "1" and
                            // "yes" both enable it.
                            mainWindow.OpenFD.Multiselect = args.Length > 2 && args[2] != "0" ? true : false;    //Arg 3: Multiselect
                            mainWindow.OpenFD.Filter = args.Length > 3 ? args[3] : String.Empty;                 //Arg 4: File Filter
                            mainWindow.OpenFD.FilterIndex = args.Length > 4 ? TryConvertToInt32(args[4], 1) : 1; //Arg 5: Filter Index
                            mainWindow.OpenFD.RestoreDirectory = true;
                            break;
                        }

                    case "d":   //Open Directory
                        {
                            mainWindow.Mode = DialogSettings.Mode.OpenDirectory;
                            mainWindow.OpenDD = new System.Windows.Forms.FolderBrowserDialog();
                            // The folder dialog has no InitialDirectory, so its starting folder is
                            // set through SelectedPath.
                            mainWindow.OpenDD.SelectedPath = initialDirectory;
                            break;
                        }

                    case "sa":  //Save As
                        {
                            mainWindow.Mode = DialogSettings.Mode.SaveAs;
                            mainWindow.SaveAs = new SaveFileDialog();
                            mainWindow.SaveAs.InitialDirectory = initialDirectory;
                            // In save mode, arg 3 is the suggested file name rather than a
                            // multiselect flag.
                            mainWindow.SaveAs.FileName = args.Length > 2 ? args[2] : "test.exe";                //Arg 3: Filename suggestion
                            mainWindow.SaveAs.Filter = args.Length > 3 ? args[3] : "All Files(*.*)|*.*";         //Arg 4: File Filter
                            mainWindow.SaveAs.FilterIndex = args.Length > 4 ? TryConvertToInt32(args[4], 1) : 1; //Arg 5: Filter Index
                            mainWindow.SaveAs.RestoreDirectory = true;
                            break;
                        }

                    default:
                        break;
                }

                // The console must exist before InitializeWindows, because that call blocks until
                // the WPF application exits.
                ShowConsole();
                InitializeWindows();

                while (!mainWindow.isFinished)
                {   //Waits until the dialog is closed
                    Thread.Sleep(50);
                }

                //Writes the selections to the console output
                if (!mainWindow.multiSelect)    //Single selection
                {
                    // "cancel" marks a cancelled dialog, and an empty line is printed so the
                    // caller still reads one line.
                    if (!mainWindow.FileName.Equals("cancel"))
                        Console.WriteLine(mainWindow.FileName);
                    else
                        Console.WriteLine(string.Empty);
                }
                else    //Multiple selections
                {
                    // Each selected path goes on its own line.
                    foreach (var FileName in mainWindow.FileNames)
                    {
                        Console.WriteLine(FileName);
                    }
                }
            }

            catch (Exception)
            {
            }

            finally
            {
                //Terminates this program
                if (mainWindow != null)
                {
                    mainWindow.Close();
                    mainWindow = null;
                }

                HideConsole();

                // The exit code is always 0, even after an exception, so callers detect
                // cancellation from the empty output.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Reuses an existing console window if there is one, and otherwise allocates a new
        /// console.
        /// </summary>
        private static void ShowConsole()
        {
            var handle = GetConsoleWindow();

            if (handle == IntPtr.Zero)
            {
                AllocConsole();
            }
            else
            {
                ShowWindow(handle, SW_SHOW);
            }
        }

        private static void HideConsole()
        {
            var handle = GetConsoleWindow();
            ShowWindow(handle, SW_HIDE);
        }

        private static void InitializeWindows()
        {
            WinApp = new Application();
            WinApp.Run(mainWindow);
        }

        /// <summary>
        /// Returns replacement when conversion throws, so "abc" or "99999999999" gives the fallback
        /// index 1.
        /// </summary>
        private static int TryConvertToInt32(string str, int replacement)
        {
            try
            {
                return Convert.ToInt32(str);
            }
            catch
            {
                return replacement;
            }
        }
    }
}
