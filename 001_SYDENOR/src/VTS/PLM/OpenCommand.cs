/*
 * Parses the open command, which names a session in an organisation and may also carry a project
 * and an invitation code. Parse needs session and orgid plus either filtersession or ppi. It
 * converts the ids to integers, strips every recognised key, and keeps the remaining parameters as
 * launch Variables. MatchesSessionID tests a session against the optional filter. AddCommand
 * registers the instance here and, through InviteCommand, also under the invitation key when an
 * invitation code was given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR;
using SYDENOR.VTS.PLM.PageHome;
using SYDENOR.VTS.Page;

namespace SYDENOR.VTS.PLM
{
    public class OpenCommand : InviteCommand
    {
        public new const string COMMAND = "open-idp";
        public override string Command => COMMAND;
        private const string PPI_ARG = "ppi";
        private const string SESSION_ARG = "session";
        /// <summary>
        /// Unlike InviteCommand, the invitation code is read from invitesession; a plain code
        /// parameter stays in the query and ends up in Variables.
        /// </summary>
        private const string SESSION_CODE_ARG = "invitesession";
        private const string ORGID_ARG = "orgid";
        private const string FILTERSESSIONID_ARG = "filtersession";
        public int SessionID { get; set; }
        public int OrgID { get; set; }
        public string PlayerProjectInfo { get; set; }
        public bool FilterBySession { get; set; }

        private Dictionary<string, object> _query;

        public override bool Parse(Uri uri)
        {
            Utils.Log("Read OpenProjectCommand");
            ConsoleItem consoleItem = APPCommandHandler<PlayerCommandHandler>.CreateConsoleItem(uri);

            _query = Utils.GetURLParameters(uri);
            object foundValue = null;

            ParseConnectionArgument(_query, consoleItem);

            if (_query.TryGetValue(SESSION_ARG, out object sessionValue) && _query.TryGetValue(ORGID_ARG, out object orgValue))
            {
                // Both keys are looked up, so ppi is read even when filtersession is
                // present.
                if(_query.TryGetValue(FILTERSESSIONID_ARG, out object isSessionFilter) | _query.TryGetValue(PPI_ARG, out foundValue))
                {
                    OrgID = orgValue.ToInt();
                    consoleItem.Add(ELogType.Info, "OrgId", OrgID.ToString());

                    SessionID = sessionValue.ToInt();
                    consoleItem.Add(ELogType.Info, "SessionId", SessionID.ToString());
                    _query.TryGetValue(SESSION_CODE_ARG, out object sessionCodeValue);
                    SessionCode = sessionCodeValue as string;
                    if(string.IsNullOrEmpty(SessionCode) == false)
                        consoleItem.Add(ELogType.Info, "SessionCode", SessionCode);
                    // With only filtersession given, foundValue stays null, so PlayerProjectInfo
                    // is null.
                    PlayerProjectInfo = foundValue as string;
                    if (string.IsNullOrEmpty(PlayerProjectInfo) == false)
                        consoleItem.Add(ELogType.Info, "PPI", PlayerProjectInfo);
                    // Only the exact string true turns the filter on; True or 1 leave it off.
                    FilterBySession = isSessionFilter as string == "true";
                    CleanQuery();
                    Variables.Clear();
                    // For example, ?session=5&orgid=2&ppi=abc&lang=fr yields SessionID 5, OrgID 2,
                    // PlayerProjectInfo abc, and Variables holding only lang=fr.
                    Variables.AddRange(_query);
                    return true;
                }
            }

            Utils.Log("The command has some invalid or missing argument(s):\n" + uri);
            consoleItem.Add(ELogType.Error, "Parsing", "The command has some invalid or missing argument(s)");
            return false;
        }

        private void CleanQuery()
        {
            CleanQuery(ref _query);
            _query.Remove(PPI_ARG);
            _query.Remove(SESSION_ARG);
            _query.Remove(SESSION_CODE_ARG);
            _query.Remove(ORGID_ARG);
            _query.Remove(FILTERSESSIONID_ARG);
        }

        public override bool MatchesSessionID(int sessionID)
        {
            // With FilterBySession false any id matches; with it true and SessionID 5, only 5
            // matches.
            return FilterBySession == false || SessionID == sessionID;
        }

        public override List<string> GetHeritageCommandKeys()
        {
            List<string> list = base.GetHeritageCommandKeys();
            list.Add(COMMAND);
            return list;
        }

        public override void AddCommand()
        {
            // Registers under open-idp every time; the base chain then adds invite-to-session when
            // SessionCode is set and id-vts when a sign-in hint was parsed.
            _handler.AddCommand(COMMAND, this);
            base.AddCommand();
        }
    }
}
