using System;
using System.Windows;
using Microsoft.Win32;

namespace FileBrowserExclusive.UI
{
    /// <summary>
    /// An invisible window that shows, once loaded, the dialog selected by Mode and keeps what the
    /// user chose. FileName stays "cancel" when nothing is chosen. isFinished is set and the window
    /// closes itself in every case, so Application.Run returns.
    /// </summary>
    public partial class MainWindow : Window
    {
        public DialogSettings.Mode Mode { get; set; }
        public OpenFileDialog OpenFD { get; set; }
        public System.Windows.Forms.FolderBrowserDialog OpenDD { get; set; }
        public SaveFileDialog SaveAs { get; set; }

        public bool isFinished { get; private set; }
        public bool multiSelect { get; private set; }
        public string FileName { get; private set; } = "cancel";
        public string[] FileNames { get; private set; } = new string[0];

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (Mode)
                {
                    case DialogSettings.Mode.OpenFile:
                        if (OpenFD != null && OpenFD.ShowDialog(this) == true)
                        {
                            FileName = OpenFD.FileName;
                            FileNames = OpenFD.FileNames;
                            multiSelect = OpenFD.Multiselect;
                        }
                        break;

                    case DialogSettings.Mode.OpenDirectory:
                        if (OpenDD != null && OpenDD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            FileName = OpenDD.SelectedPath;
                            FileNames = new[] { OpenDD.SelectedPath };
                        }
                        break;

                    case DialogSettings.Mode.SaveAs:
                        if (SaveAs != null && SaveAs.ShowDialog(this) == true)
                        {
                            FileName = SaveAs.FileName;
                            FileNames = SaveAs.FileNames;
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // A dialog that fails to open counts as a cancel.
                FileName = "cancel";
                FileNames = new string[0];
                multiSelect = false;
            }
            finally
            {
                isFinished = true;
                Close();
            }
        }
    }
}
