/*
 * Parses the session invitation command: an optional sign-in hint plus a required session code
 * taken from the code parameter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR;

namespace SYDENOR.VTS.PLM
{
    public class InviteCommand : ConnectionArgumentsCommand
    {
        public new const string COMMAND = "invite-to-session";
        public override string Command => COMMAND;
        private const string SESSION_CODE_ARG = "code";
        public string SessionCode { get; set; }

        public override bool Parse(Uri uri)
        {
            Utils.Log("Read InviteCommand");
            ConsoleItem consoleItem = PlayerCommandHandler.CreateConsoleItem(uri);
            Dictionary<string, object> _query = Utils.GetURLParameters(uri);
            // The connection hint is optional, so its result is ignored; the call still matters
            // because it resolves _handler for AddCommand.
            ParseConnectionArgument(_query, consoleItem);
            if (_query.TryGetValue(SESSION_CODE_ARG, out object foundValue))
            {
                SessionCode = foundValue as string;
                return true;
            }
            else
            {
                Utils.Log("The command has some invalid or missing argument(s):\n" + uri);
                consoleItem.Add(ELogType.Error, "Parsing", "The command has some invalid or missing argument(s)");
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
            // A code parameter that is present but empty still parses, yet nothing is registered
            // under COMMAND; the base call may still register the sign-in hint.
            if (!string.IsNullOrEmpty(SessionCode))
            {
                _handler.AddCommand(COMMAND, this);
            }
            base.AddCommand();
        }
    }
}
