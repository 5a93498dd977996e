/*
 * File browser contract whose four entry points each take a result callback and a GameObject
 * container and return an IFileBrowser; both file selection overloads and SaveAs report a list of
 * strings, while SelectFolder reports a single string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.InAppFileBrowser
{
    public interface IFileBrowser
    {
        IFileBrowser SelectFiles(Action<List<string>> callback, GameObject container, bool multiselection = false, string extension = null, string initialDirectory = null);
        /// <summary>
        /// Takes a sequence of extensions; unlike the overload above, multiselection has no default
        /// and must be passed.
        /// </summary>
        IFileBrowser SelectFiles(Action<List<string>> callback, GameObject container, bool multiselection, IEnumerable<string> extensions, string initialDirectory = null);
        IFileBrowser SelectFolder(Action<string> callback, GameObject container, string initialDirectory = null);
        IFileBrowser SaveAs(Action<List<string>> callback, GameObject container, string initialfileName, IEnumerable<string> extensions, string initialDirectory = null);
    }
}
