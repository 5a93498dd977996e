// Stand-in for the product's web services: what the stand-in server is started with (accounts, courses, catalog, version).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WebApi
{
    /// <summary>
    /// State of an account as the sign-in service sees it; it selects the code a sign-in gets.
    /// </summary>
    public enum EAccountState
    {
        Active,
        NotActivated,
        NoPassword,
        PasswordExpired
    }

    /// <summary>
    /// An account the server is started with.
    /// </summary>
    public class AccountSpec
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public EAccountState State { get; set; } = EAccountState.Active;

        /// <summary>
        /// Reads "login:password:FirstName:LastName[:inactive|expired]". An empty password gives an
        /// account whose password is still to be set.
        /// </summary>
        public static AccountSpec Parse(string text)
        {
            string[] parts = text.Split(':');
            if (parts.Length < 4 || parts.Length > 5 || string.IsNullOrWhiteSpace(parts[0]))
            {
                throw new ArgumentException("account must be login:password:FirstName:LastName[:inactive|expired], got \"" + text + "\"");
            }

            var spec = new AccountSpec
            {
                Login = parts[0].ToLowerInvariant(),
                Password = parts[1],
                FirstName = parts[2],
                LastName = parts[3]
            };

            if (string.IsNullOrEmpty(spec.Password))
            {
                spec.State = EAccountState.NoPassword;
            }
            else if (parts.Length == 5)
            {
                switch (parts[4])
                {
                    case "inactive":
                        spec.State = EAccountState.NotActivated;
                        break;
                    case "expired":
                        spec.State = EAccountState.PasswordExpired;
                        break;
                    case "active":
                        break;
                    default:
                        throw new ArgumentException("unknown account state \"" + parts[4] + "\" (inactive or expired)");
                }
            }
            return spec;
        }
    }

    /// <summary>
    /// A leaderboard score the server is started with.
    /// </summary>
    public class ScoreSpec
    {
        public string Course { get; set; }
        public string Login { get; set; }
        public int Score { get; set; }

        /// <summary>
        /// Reads "course:login:score", where course is the name of a course folder.
        /// </summary>
        public static ScoreSpec Parse(string text)
        {
            string[] parts = text.Split(':');
            if (parts.Length != 3 || !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int score))
            {
                throw new ArgumentException("score must be course:login:score, got \"" + text + "\"");
            }
            return new ScoreSpec { Course = parts[0], Login = parts[1].ToLowerInvariant(), Score = score };
        }
    }

    /// <summary>
    /// Everything the server answers from besides what it receives.
    /// </summary>
    public class WebApiOptions
    {
        public List<AccountSpec> Accounts { get; } = new List<AccountSpec>();
        public List<ScoreSpec> Scores { get; } = new List<ScoreSpec>();

        /// <summary>
        /// Folder whose sub-folders are project folders, each served as one course.
        /// </summary>
        public string CoursesFolder { get; set; }

        /// <summary>
        /// Folder laid out as a catalog (Avatars/, Sceneries/, Animations/ with item .data files).
        /// </summary>
        public string CatalogFolder { get; set; }

        /// <summary>
        /// Current application version for the update check; none means the update URL answers 404.
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Download link given with the current version; the server's own address when not set.
        /// </summary>
        public string UpdateLink { get; set; }

        /// <summary>
        /// Session code that an invitation must carry; none means every invitation is refused.
        /// </summary>
        public string SessionCode { get; set; }

        public int TokenLifetimeSeconds { get; set; } = 3600;

        /// <summary>
        /// Lines written by the server (sign-ins, codes it "mails", messages received); null for none.
        /// </summary>
        public Action<string> Log { get; set; }

        /// <summary>
        /// Reads the command line of the exe. Returns the port to listen on.
        /// </summary>
        public static WebApiOptions Parse(string[] args, out int port)
        {
            var options = new WebApiOptions();
            port = WebApiServer.DefaultPort;

            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i];
                if (i + 1 >= args.Length)
                {
                    throw new ArgumentException("missing value after " + name);
                }
                string value = args[++i];

                switch (name)
                {
                    case "--port":
                        port = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "--account":
                        options.Accounts.Add(AccountSpec.Parse(value));
                        break;
                    case "--courses":
                        options.CoursesFolder = value;
                        break;
                    case "--catalog":
                        options.CatalogFolder = value;
                        break;
                    case "--app-version":
                        options.AppVersion = value;
                        break;
                    case "--update-link":
                        options.UpdateLink = value;
                        break;
                    case "--session-code":
                        options.SessionCode = value;
                        break;
                    case "--token-lifetime":
                        options.TokenLifetimeSeconds = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "--score":
                        options.Scores.Add(ScoreSpec.Parse(value));
                        break;
                    default:
                        throw new ArgumentException("unknown option " + name);
                }
            }
            return options;
        }
    }
}
