/*
 * Enums for account activation modes and civility; unset fields default to the 0 member.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace SYDENOR.VTS.Login
{
    public enum EActivationMode { SendActivation = 0, ChangePassword = 1, ForgotPassword = 2, ExpiratePassword = 3, SetPassword = 4 }
    public enum ECivility { Mr = 0, Mrs = 1 }
}
