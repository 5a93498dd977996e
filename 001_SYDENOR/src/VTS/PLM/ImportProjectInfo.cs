/*
 * Describes one project import: how it was started, where the archive is, which project id and
 * version it carries, and the options that steer it. The constructor parses the URL and derives
 * LocalPath and Extension. When that path is an existing file, it also reads the id and version
 * from the archive's project info. Callers such as PlayerImportCommand may then overwrite those
 * values from command arguments, check the extension with VerifyExtension, and attach a
 * ProjectInfoController, which receives the collected Variables.
 */
using SYDENOR;
using SYDENOR.Localization;
using SYDENOR.VTS.Download;
using SYDENOR.VTS.PLM.PageHome;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SYDENOR.VTS.PLM
{
    public class ImportProjectInfo
    {
        const string UNIVERSAL_EXTENSION = ".vtsu";

        public string Version { get; set; }

        public Dictionary<string, object> Variables { get; private set; } = new Dictionary<string, object>();

        public bool AskReplace { get; set; } = true;


        /*import method*/
        public EImportMethod ImportMethod { get; private set; }
        public string Url { get; private set; }
        public string LocalPath { get; private set; }
        /*project description*/
        //project controller
        private ProjectInfoController _infoController;
        public ProjectInfoController InfoController
        {
            get => _infoController; 
            // Only this assignment copies Variables into the controller's LaunchVariables through
            // AddRangeIfNew; variables added later are not forwarded, and assigning null copies
            // nothing.
            set { 
                _infoController = value;
                if (_infoController != null)
                {
                    _infoController.LaunchVariables.AddRangeIfNew(Variables);
                }
            }
        }

        public string PlayerProjectID { get; set; }

        /*project info*/
        public string Extension { get; set; }

        //local path when url is local
        public string ArchivePath { get; set; }


        public string FinalProjectPath { get; set; }

        /*Options*/
        public bool DeleteAtTheEnd { get; set; }

        public bool AskForCatalog { get; set; }

        //launch the play at the end
        public bool LaunchAtEnd { get; set; }

        public bool ForceUpdate { get; set; }

        /// <summary>
        /// For URLScheme, DeleteExisting, OpenDetail, CanOverwritePerform and Confirmation are
        /// false and IncludePerform is true. For ImportButton, Confirmation is true, IncludePerform
        /// is false and the other three are true.
        /// </summary>
        public bool DeleteExisting => ImportMethod != EImportMethod.URLScheme;

        public bool Confirmation => ImportMethod == EImportMethod.ImportButton;

        public bool OpenDetail => ImportMethod != EImportMethod.URLScheme;

        public bool CanOverwritePerform => ImportMethod != EImportMethod.URLScheme;

        public bool IncludePerform => ImportMethod != EImportMethod.ImportButton;

        public bool HasProjectID => !string.IsNullOrEmpty(PlayerProjectID);
        public bool HasVersion => !string.IsNullOrEmpty(Version);

        public bool HasFileLocally { get; set; }

        public DownloadPackage DownloadPackage { get; set; }

        public ImportProjectInfo(EImportMethod importMethod, string url)
        {
            ImportMethod = importMethod;
            try
            {
                Uri fullUri = new Uri(url);
                Url = url;
                HasFileLocally = fullUri.IsFile;
                LocalPath = fullUri.LocalPath;
                //getting extension
                Extension = Path.GetExtension(LocalPath);

                LoadProjectInfo(LocalPath);
            }
            catch (Exception ex)
            {
                Utils.LogError(ex.Message + "\nWith url=" + url);
            }
        }

        public void LoadProjectInfo(string archivePath = null)
        {

            // ArchivePath is filled only while it is still empty, so the first path given sticks
            // for later calls.
            if(string.IsNullOrEmpty(ArchivePath))
                ArchivePath = archivePath;

            if (File.Exists(ArchivePath))
            {
                ProjectInfo projectInfoJson = VTSUtils.ExtractProjectInfoFromZip(ArchivePath, string.Empty);
                if(projectInfoJson == null)
                {
                    // If no project info can be read, any id and version set earlier are left as
                    // they were.
                    return;
                }
                PlayerProjectID = projectInfoJson.PlayerProjectID.Value;
                Version = projectInfoJson.BuildDate.Value;
            }
        }

        public bool VerifyExtension(string platformExtension, ConsoleItem consoleItem)
        {
            if (Extension == null)
            {
                UIDialog.Show("URLOpenError_Message", Url);
                consoleItem.Add(ELogType.Error, "Parsing", "Couldn't determinate file extension.");
                return false;
            }
            else if (Extension != UNIVERSAL_EXTENSION && !Extension.Equals(platformExtension))
            {
                UIDialog.Show("WrongPlatformGenericError_Message");
                consoleItem.Add(ELogType.Error, "Parsing", "Wrong platform extension.");
                return false;
            }

            return true;
        }
    }
}
