/*
 * Parses the error command, which reports an error code and an optional message through the URL
 * query. Parse logs the scheme, host, code and message to a new console item and succeeds whenever
 * a code parameter exists. AddCommand then registers the instance under COMMAND, using the
 * _handler that Parse resolved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR;

namespace SYDENOR.VTS.PLM
{
    [Serializable]
    public class ErrorCommand : AbstractArgumentCommand
    {
        public const string COMMAND = "error-idp-vts";
        public override string Command => COMMAND;
        private const string CODE_ARG = "code";
        private const string MESSAGE_ARG = "message";
        public string ErrorMessage { get; set; }
        public int ErrorCode { get; set; }
        protected PlayerCommandHandler _handler;

        public override bool Parse(Uri uri)
        {
            _handler = PersistentSingleton<PlayerCommandHandler>.Instance;
            Utils.Log("Read ErrorCommand");
            ConsoleItem consoleItem = PersistentSingleton<ConsoleManager>.Instance.Add("ErrorCommand", "Received command : " + uri?.ToString());
            consoleItem.Add(ELogType.Info, "Scheme", uri.Scheme);
            consoleItem.Add(ELogType.Info, "Host", uri.Host);
            
            var _query = Utils.GetURLParameters(uri);
            if (_query.TryGetValue(CODE_ARG, out object argValue))
            {
                ErrorCode = argValue.ToInt();
                // When the message is missing, TryGetValue sets argValue to null, so ErrorMessage
                // becomes null while Parse still returns true.
                _query.TryGetValue(MESSAGE_ARG, out argValue);
                ErrorMessage = argValue as string;
                consoleItem.Add(ELogType.Error, "Code", ErrorCode.ToString());
                consoleItem.Add(ELogType.Error, "Message", ErrorMessage);
                return true;
            }
            else
            {
                // Without a code, only the debug log records the failure; no console entry is
                // added.
                Utils.Log("The command has some invalid or missing argument(s):\n" + uri);
                return false;
            }
        }

        public override List<string> GetHeritageCommandKeys()
        {
            List<string> list = base.GetHeritageCommandKeys();
            list.Add(COMMAND);
            return list;
        }

        public override void AddCommand()
        {
            _handler.AddCommand(COMMAND, this);
            base.AddCommand();
        }
    }
}
