/*
 * Shared base for commands whose URL query may carry a sign-in hint, either an identity provider
 * (idp) or a login. Subclasses call ParseConnectionArgument early in Parse, which also resolves
 * _handler. They use CleanQuery to strip these keys before passing the remaining parameters on as
 * variables. AddCommand registers the instance under COMMAND only when a hint was found.
 */
using System.Collections.Generic;
using UnityEngine;
using SYDENOR;

namespace SYDENOR.VTS.PLM
{
    public class ConnectionArgumentsCommand : AbstractArgumentCommand
    {
        public const string COMMAND = "id-vts";
        public override string Command => "";
        private const string IDP_ARG = "idp";
        private const string LOGIN_ARG = "login";
        public string Login { get; set; }
        public string Idp { get; set; }
        public bool IgnoreConnection { get; set; }
        protected PlayerCommandHandler _handler;

        protected bool ParseConnectionArgument(Dictionary<string, object> _query, ConsoleItem consoleItem)
        {
            _handler = PersistentSingleton<PlayerCommandHandler>.Instance;
            // idp wins: when it is present the method returns before login is read, so a query
            // carrying both leaves Login unset.
            if (_query.TryGetValue(IDP_ARG, out object foundValue))
            {
                Idp = foundValue as string;
                consoleItem.Add(ELogType.Info, "IDP", Idp);   
                return true;
            }
            
            if (_query.TryGetValue(LOGIN_ARG, out foundValue))
            {
                Login = foundValue as string;
                consoleItem.Add(ELogType.Info, "Login", Login);
                return true;
            }
            
            // False means neither key was present; every caller here treats the hint as optional
            // and ignores this result.
            return false;
        }
        
        protected void CleanQuery(ref Dictionary<string, object> _query)
        {
            _query.Remove(IDP_ARG);
            _query.Remove(LOGIN_ARG);
        }

        public override List<string> GetHeritageCommandKeys()
        {
            List<string> list = base.GetHeritageCommandKeys();
            list.Add(COMMAND);
            return list;
        }

        public override void AddCommand()
        {
            if (string.IsNullOrEmpty(Login) == false || string.IsNullOrEmpty(Idp) == false)
            {
                _handler.AddCommand(COMMAND, this);
            }

            base.AddCommand();
        }
    }
}
