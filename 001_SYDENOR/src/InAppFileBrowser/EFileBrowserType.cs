/*
 * Three browsing modes: selecting files, saving as, or selecting a folder.
 */
using UnityEngine;

namespace SYDENOR.InAppFileBrowser
{
    public enum EFileBrowserType
    {
        SelectFiles,
        SaveAs,
        SelectFolder
    }
}
