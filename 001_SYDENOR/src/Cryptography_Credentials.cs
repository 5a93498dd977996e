/*
 * Holds the password, salt and IV as serialized fields on a singleton and exposes them as static
 * properties, which Cryptography reads when it builds its default key and IV.
 */
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// Cryptography credentials are stored in this file
    /// </summary>
    public class Cryptography_Credentials : PersistentSingleton<Cryptography_Credentials>
    {
        [SerializeField]
        private string _password;
        [SerializeField]
        private string _salt;
        [SerializeField]
        private string _iv;

        public static string Password => Instance._password;
        public static string Salt => Instance._salt;
        public static string IV => Instance._iv;
    }
}
