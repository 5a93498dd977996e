/*
 * Parses the authentication command, whose only argument is a request id taken from the URL query.
 * Parse resolves the command handler, logs to a console item, and rejects a missing or invalid id
 * with a dialog; otherwise it keeps the id, cut to 32 characters. AddCommand registers the
 * instance under COMMAND and then calls the base. It uses _handler, which only Parse sets, so
 * Parse must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR;
using SYDENOR.Localization;
using SYDENOR.VTS.PLM.PageHome;

namespace SYDENOR.VTS.PLM
{
    public class AuthenticationCommand : AbstractArgumentCommand
    {
        public const string COMMAND = "authentication-oauth";
        public override string Command => COMMAND;
        private const string REQUESTID_ARG = "requestid";
        public string RequestID { get; set; }
        protected PlayerCommandHandler _handler;

        public override bool Parse(Uri uri)
        {
            _handler = PersistentSingleton<PlayerCommandHandler>.Instance;
            Utils.Log("Read AuthenticationCommand");
            ConsoleItem consoleItem = PlayerCommandHandler.CreateConsoleItem(uri);

            if (Utils.GetURLParameters(uri).TryGetValue(REQUESTID_ARG, out object argValue))
            {
                RequestID = argValue as string;
            }
            else
            {
                UIDialog.ShowNotLoc(Loc.Format("URLScheme_missingArgument", uri.ToString(), REQUESTID_ARG));
                consoleItem.Add(ELogType.Error, "Parsing", "Command is missing a regestId value");
                return false;
            }

            if (!StringUtils.CorrectString(RequestID, 32))
            {
                UIDialog.ShowNotLoc(Loc.Format("URLScheme_AuthWrongRequestID", uri.ToString()));
                consoleItem.Add(ELogType.Error, "Invalid", "Invalid regestId value : " + RequestID);
                return false;
            }

            consoleItem.Add(ELogType.Info, "RequestId", RequestID);

            Utils.Log("Execute AuthenticationCommand");
            // Keeps at most the first 32 characters: a 40-character id becomes its first 32, and
            // shorter ids pass unchanged.
            if (!string.IsNullOrEmpty(RequestID) && RequestID.Length > 32)
            {
                RequestID = RequestID.Substring(0, 32);
            }

            return true;
        }

        public override List<string> GetHeritageCommandKeys()
        {
            // The base list gets this command's key appended, so the returned list ends with
            // COMMAND.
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
