namespace FileBrowserExclusive.UI
{
    /// <summary>
    /// Settings shared by Program and MainWindow.
    /// </summary>
    public static class DialogSettings
    {
        /// <summary>
        /// Which dialog MainWindow shows once it is loaded.
        /// </summary>
        public enum Mode
        {
            OpenFile,
            OpenDirectory,
            SaveAs
        }
    }
}
