/*
 * Parses the import command: a required url to a project archive, plus an optional project id,
 * version and switches for auto-launch, forced update and ignoring connection. Parse repairs the
 * url and builds an ImportProjectInfo for it. It checks the extension against _platformeExtension,
 * which platform subclasses replace, and copies options from the query onto that info. Query
 * values override the id and version read from the archive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR;

namespace SYDENOR.VTS.PLM
{
    public class PlayerImportCommand : ConnectionArgumentsCommand
    {
        public new const string COMMAND = "import-vts";
        public override string Command => COMMAND;
        private Dictionary<string, object> _query;

        protected string _platformeExtension = ".vts";

        public ImportProjectInfo ImportInfo { get; set; }

        public override bool Parse(Uri uri)
        {
            Utils.Log("Read ImportCommand");
            ConsoleItem consoleItem = PlayerCommandHandler.CreateConsoleItem(uri);
            _query = Utils.GetURLParameters(uri);
            ParseConnectionArgument(_query, consoleItem);
            // Fails when url is absent, null or empty; the second test is a double negation of
            // IsNullOrEmpty.
            if (_query.TryGetValue("url", out object foundValue)==false || !string.IsNullOrEmpty(foundValue as string)==false)
            {
                consoleItem.Add(ELogType.Error, "Parsing", "The command is missing an URL argument.");
                return false;
            }
            string url = foundValue as string;
            // Each backslash is doubled, so a path with one backslash between folders ends up with
            // two.
            url = url.Replace("\\", "\\\\");
            if (url.StartsWith("http//"))
            {
                url = url.Replace("http//", "http://");
            }
            else if (url.StartsWith("https//"))
            {
                url = url.Replace("https//", "https://");
            }
            ImportInfo = new ImportProjectInfo(EImportMethod.URLScheme, url);
            consoleItem.Add(ELogType.Info, "URL", ImportInfo.Url);

            if (!ImportInfo.VerifyExtension(_platformeExtension, consoleItem))
                return false;
            
            if (_query.TryGetValue("ppi", out foundValue))
            {
                string ppi = foundValue as string;
                consoleItem.Add(ELogType.Info, "PPI", ppi);
                ImportInfo.PlayerProjectID = ppi;
                //version comes with ppi
                if (_query.TryGetValue("version", out foundValue))
                {
                    string version = foundValue as string;
                    consoleItem.Add(ELogType.Info, "version", version);
                    ImportInfo.Version = version;
                }
            }
            if (_query.TryGetValue("autolaunch", out foundValue))
            {
                string autolaunch = foundValue as string;
                consoleItem.Add(ELogType.Info, "Launch at end", autolaunch);
                // Each switch is on only for the exact string true.
                ImportInfo.LaunchAtEnd = autolaunch == "true";
            }
            if (_query.TryGetValue("forceupdate", out foundValue))
            {
                string forceupdate = foundValue as string;
                consoleItem.Add(ELogType.Info, "Force update", forceupdate);
                ImportInfo.ForceUpdate = forceupdate == "true";
            }
            if (_query.TryGetValue("ignoreconnexion", out foundValue))
            {
                IgnoreConnection = (foundValue as string) == "true";
                consoleItem.Add(ELogType.Info, "IgnoreConnexion", IgnoreConnection.ToString());
            }
            // Leftover parameters are kept only when the project will be launched: CleanQuery
            // strips every recognised key, so ?url=...&autolaunch=true&lang=fr leaves only lang=fr
            // as a launch variable.
            if (ImportInfo.LaunchAtEnd)
            {
                CleanQuery();
                ImportInfo.Variables.AddRange(_query);
            }
            
            return true;
        }
        
        private void CleanQuery()
        {
            CleanQuery(ref _query);
            _query.Remove("url");
            _query.Remove("ppi");
            _query.Remove("version");
            _query.Remove("autolaunch");
            _query.Remove("forceupdate");
            _query.Remove("ignoreconnexion");
        }


        public override List<string> GetHeritageCommandKeys()
        {
            List<string> list = base.GetHeritageCommandKeys();
            list.Add(COMMAND);
            return list;
        }

        public override void AddCommand()
        {
            // Registers under import-vts, then the base adds id-vts when a sign-in hint was
            // parsed; _handler comes from ParseConnectionArgument during Parse.
            _handler.AddCommand(COMMAND, this);
            base.AddCommand();
        }
    }
}
