/*
 * Routes incoming URIs to the matching player command. ReadCommand turns a URI without the app
 * scheme into an import command that carries the original URI as its url parameter. It rejects
 * what this app cannot handle, picks the command class from the URI host and starts ParseAfterInit
 * for it. The chosen command stays in _currentCommand and receives focus changes. GetCommandKey
 * maps a command type to the key it is stored under.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


namespace SYDENOR.VTS.PLM
{
    public class PlayerCommandHandler : APPCommandHandler<PlayerCommandHandler>
    {
        public override void ReadCommand(Uri uriCommand, bool priority)
        {
            if (!uriCommand.Scheme.Equals(VTSCommand.URL_SCHEME))
            {
                Utils.Log("Try Open from local at " + uriCommand.LocalPath);
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("url", uriCommand.ToString());
                // A plain file URI, for example, becomes an import command whose url argument is
                // that URI, so the import path handles it.
                uriCommand = new Uri(VTSCommand.GeneratePlayerImportCommand(parameters));
            }

            // Rejects every command, even a well-formed one, when VTSInfos.PlayerMulti is false.
            if (!VTSInfos.PlayerMulti || !uriCommand.Scheme.Equals(VTSCommand.URL_SCHEME))
            {
                LogErrorConsoleAndDebug(uriCommand, "Command can't be recognized by this app.");
                return;
            }

            Utils.Log(string.Format("Scheme => {0} & Host => {1}", uriCommand.Scheme, uriCommand.Host));

            switch (uriCommand.Host)
            {
                case PlayerImportCommand.COMMAND:
                    // The import class depends on the platform, so each build checks its own
                    // archive extension.
                    if (AppInfos.Android)
                        _currentCommand = new ImportCommandAndroid();
                    else if (AppInfos.IOS)
                        _currentCommand = new ImportCommandIOS();
                    else
                        _currentCommand = new PlayerImportCommand();
                    break;
                case AuthenticationCommand.COMMAND:
                    _currentCommand = new AuthenticationCommand();
                    break;
                case InviteCommand.COMMAND:
                    _currentCommand = new InviteCommand();
                    break;
                case OpenCommand.COMMAND:
                    _currentCommand = new OpenCommand();
                    break;
                case ErrorCommand.COMMAND:
                    _currentCommand = new ErrorCommand();
                    break;
                default:
                    LogErrorConsoleAndDebug(uriCommand, "Command not recognized");
                    return;
            }
            if(_currentCommand != null)
                StartCoroutine(ParseAfterInit(_currentCommand, uriCommand, priority));
        }

        void OnApplicationFocus(bool focus)
        {
            // Forwarding focus lets ImportCommandAndroid stop waiting once the system permission
            // dialog closes.
            if (_currentCommand != null)
                _currentCommand.OnApplicationFocus(focus);
        }

        private void LogErrorConsoleAndDebug(Uri uri, string message)
        {
            Utils.LogError(message);
            PlayerCommandHandler.CreateConsoleItem(uri).Add(ELogType.Error, "Command", message);
        }

        protected override string GetCommandKey<T>()
        {
            // Only exact types match: GetCommandKey<ImportCommandAndroid>() returns an empty
            // string, which is why ImportCommandAndroid clears by PlayerImportCommand.
            if (typeof(PlayerImportCommand) == typeof(T))
                return PlayerImportCommand.COMMAND;
            if (typeof(OpenCommand) == typeof(T))
                return OpenCommand.COMMAND;
            if (typeof(InviteCommand) == typeof(T))
                return InviteCommand.COMMAND;
            // ConnectionArgumentsCommand is keyed by COMMAND (id-vts) even though its Command
            // property is empty.
            if (typeof(ConnectionArgumentsCommand) == typeof(T))
                return ConnectionArgumentsCommand.COMMAND;
            if (typeof(ErrorCommand) == typeof(T))
                return ErrorCommand.COMMAND;
            if (typeof(AuthenticationCommand) == typeof(T))
                return AuthenticationCommand.COMMAND;

            return string.Empty;
        }
        
        public void ClearConnectionCommand()
        {
            _receivedCommand.Remove(ConnectionArgumentsCommand.COMMAND);
        }
    }
}
