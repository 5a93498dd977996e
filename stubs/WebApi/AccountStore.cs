// Stand-in for the product's sign-in service: accounts, issued tokens and the codes it mails, kept in memory.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace WebApi
{
    /// <summary>
    /// An account of the sign-in service.
    /// </summary>
    public class Account
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Civility { get; set; }
        public string Locale { get; set; }
        public EAccountState State { get; set; }

        /// <summary>
        /// Code mailed for activating the account or setting its first password; null when none is due.
        /// </summary>
        public string ActivationCode { get; set; }
        public bool DeletionRequested { get; set; }
    }

    /// <summary>
    /// Tokens handed out by a sign-in or a refresh.
    /// </summary>
    public class IssuedToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string IdToken { get; set; }
        public string Login { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    /// <summary>
    /// A mail the service would send: here it is kept and written to the log.
    /// </summary>
    public class SentMail
    {
        public string Login { get; set; }
        public string Subject { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// Accounts, tokens, activation and reset codes. Not thread-safe: the server locks around it.
    /// </summary>
    public class AccountStore
    {
        private const string CODE_CHARACTERS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int CODE_LENGTH = 6;

        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IssuedToken> _accessTokens = new Dictionary<string, IssuedToken>();
        private readonly Dictionary<string, IssuedToken> _refreshTokens = new Dictionary<string, IssuedToken>();
        private readonly Dictionary<string, string> _resetCodes = new Dictionary<string, string>();
        private readonly Action<string> _log;

        public int TokenLifetimeSeconds { get; }
        public List<SentMail> Mails { get; } = new List<SentMail>();

        public AccountStore(int tokenLifetimeSeconds, Action<string> log)
        {
            TokenLifetimeSeconds = tokenLifetimeSeconds;
            _log = log;
        }

        public Account Find(string login)
        {
            if (string.IsNullOrWhiteSpace(login))
            {
                return null;
            }
            _accounts.TryGetValue(login.Trim(), out Account account);
            return account;
        }

        /// <summary>
        /// Adds an account; one that still has to be activated or given a password gets its code mailed.
        /// </summary>
        public Account Add(Account account)
        {
            _accounts[account.Login] = account;
            if (account.State == EAccountState.NotActivated || account.State == EAccountState.NoPassword)
            {
                account.ActivationCode = NewCode();
                SendMail(account.Login, account.State == EAccountState.NoPassword ? "password definition code" : "activation code", account.ActivationCode);
            }
            return account;
        }

        public void SendMail(string login, string subject, string code)
        {
            Mails.Add(new SentMail { Login = login, Subject = subject, Code = code });
            _log?.Invoke("mail to " + login + ": " + subject + " " + code);
        }

        public IssuedToken IssueTokens(Account account)
        {
            var token = new IssuedToken
            {
                AccessToken = NewSecret(),
                RefreshToken = NewSecret(),
                IdToken = NewSecret(),
                Login = account.Login,
                ExpiresAt = DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds)
            };
            _accessTokens[token.AccessToken] = token;
            _refreshTokens[token.RefreshToken] = token;
            return token;
        }

        /// <summary>
        /// Trades a refresh token for new tokens; the old pair stops working. Null for an unknown one.
        /// </summary>
        public IssuedToken Refresh(string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken) || !_refreshTokens.TryGetValue(refreshToken, out IssuedToken old))
            {
                return null;
            }
            _refreshTokens.Remove(old.RefreshToken);
            _accessTokens.Remove(old.AccessToken);
            Account account = Find(old.Login);
            return account == null ? null : IssueTokens(account);
        }

        /// <summary>
        /// Account of an access token. Returns 0, or the error code: 4017 for a missing or unknown
        /// token, 4018 for an expired one (the player then refreshes and retries).
        /// </summary>
        public int Resolve(string accessToken, out Account account)
        {
            account = null;
            if (string.IsNullOrEmpty(accessToken) || !_accessTokens.TryGetValue(accessToken, out IssuedToken token))
            {
                return 4017;
            }
            if (DateTime.UtcNow >= token.ExpiresAt)
            {
                return 4018;
            }
            account = Find(token.Login);
            return account == null ? 4017 : 0;
        }

        /// <summary>
        /// Mails a password reset code to the account.
        /// </summary>
        public void SendResetCode(Account account)
        {
            string code = NewCode();
            _resetCodes[code] = account.Login;
            SendMail(account.Login, "password reset code", code);
        }

        /// <summary>
        /// Account a reset code was mailed to; the code is used up. Null for an unknown code.
        /// </summary>
        public Account TakeResetCode(string code)
        {
            if (string.IsNullOrEmpty(code) || !_resetCodes.TryGetValue(code.Trim().ToUpperInvariant(), out string login))
            {
                return null;
            }
            _resetCodes.Remove(code.Trim().ToUpperInvariant());
            return Find(login);
        }

        public static bool CodeMatches(string expected, string given)
        {
            return !string.IsNullOrEmpty(expected) && !string.IsNullOrEmpty(given)
                && string.Equals(expected, given.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public static string NewCode()
        {
            char[] code = new char[CODE_LENGTH];
            for (int i = 0; i < code.Length; i++)
            {
                code[i] = CODE_CHARACTERS[RandomNumberGenerator.GetInt32(CODE_CHARACTERS.Length)];
            }
            return new string(code);
        }

        public static string NewSecret()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }

        /// <summary>
        /// The rule the player shows before sending a new password: at least 8 characters with a
        /// lower-case letter, an upper-case letter and a digit.
        /// </summary>
        public static bool PasswordIsValid(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < 8)
            {
                return false;
            }
            bool hasLower = false;
            bool hasUpper = false;
            bool hasDigit = false;
            foreach (char c in password)
            {
                hasLower |= char.IsLower(c);
                hasUpper |= char.IsUpper(c);
                hasDigit |= char.IsDigit(c);
            }
            return hasLower && hasUpper && hasDigit;
        }
    }
}
