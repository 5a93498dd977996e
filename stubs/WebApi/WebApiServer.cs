// Stand-in for the product's web services (sign-in service and course server): a plain local HTTP server answering the player's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace WebApi
{
    /// <summary>
    /// Listens on 127.0.0.1 and answers the calls the player makes, from what it was started with
    /// and what it has received. Replies carry only the fields the player reads; an error is a
    /// non-200 status with {"code": N}, the code the player maps to its messages.
    /// Base URLs (the Config.data values): sign-in "auth/", course server "api/", web API "web/",
    /// update "update/version".
    /// </summary>
    public class WebApiServer
    {
        public const int DefaultPort = 5080;

        public const string AUTH = "auth/";
        public const string PERFORM = "api/";
        public const string WEB = "web/";
        public const string UPDATE = "update/version";
        public const string DOWNLOAD = "download/";

        private const int TEMP_AUTH_CODE_MINUTES = 5;

        private readonly object _lock = new object();
        private readonly Dictionary<string, Func<WebApiRequest, WebApiReply>> _routes = new Dictionary<string, Func<WebApiRequest, WebApiReply>>();
        private HttpListener _listener;
        private Task _loop;
        private WebApiOptions _options;
        private CourseLibrary _courses;
        private CatalogLibrary _catalog;

        /// <summary>
        /// "http://127.0.0.1:port/" while started.
        /// </summary>
        public string Prefix { get; private set; }
        public int Port { get; private set; }

        public AccountStore Accounts { get; private set; }
        public List<SupportMessage> SupportMessages { get; } = new List<SupportMessage>();
        public List<TraceUpload> TraceUploads { get; } = new List<TraceUpload>();
        public List<ProgressUpload> ProgressUploads { get; } = new List<ProgressUpload>();
        public List<TempAuthCode> TempAuthCodes { get; } = new List<TempAuthCode>();

        public WebApiServer()
        {
            _routes["POST " + AUTH + "oauth/token"] = OAuthToken;
            _routes["GET " + AUTH + "oauth/token"] = OAuthToken;
            _routes["POST " + AUTH + "api/createaccount"] = CreateAccount;
            _routes["POST " + AUTH + "api/activation/account"] = ActivateAccount;
            _routes["POST " + AUTH + "api/activation/define_password"] = DefinePassword;
            _routes["POST " + AUTH + "api/activation/resend/code"] = ResendCode;
            _routes["POST " + AUTH + "api/forget_password/code"] = ForgotPasswordCode;
            _routes["POST " + AUTH + "api/forget_password/_reset"] = ForgotPasswordReset;
            _routes["POST " + AUTH + "api/users/update_password"] = UpdatePassword;
            _routes["GET " + AUTH + "api/user_temp_auth_code"] = UserTempAuthCode;

            _routes["GET " + PERFORM + "v2/login/profil"] = Profile;
            _routes["GET " + PERFORM + "v2/refresh_token"] = OAuthToken;
            _routes["POST " + PERFORM + "v3/courses"] = Courses;
            _routes["GET " + PERFORM + "v2/dwncourse/"] = DownloadCourse;
            _routes["GET " + PERFORM + "v2/courseThumbnail/"] = CourseThumbnail;
            _routes["POST " + PERFORM + "v3/vts_catalog/check_all"] = CatalogCheckAll;
            _routes["GET " + PERFORM + "v3/vts_catalog/download"] = CatalogDownload;
            _routes["GET " + PERFORM + "v2/leaderboard"] = Leaderboard;
            _routes["POST " + PERFORM + "v2/log/experience-access"] = request => ProgressUpload(request, "experience-access");
            _routes["POST " + PERFORM + "v2/scoring"] = request => ProgressUpload(request, "scoring");
            _routes["POST " + PERFORM + "v2/session/invite_user"] = InviteUser;
            _routes["POST " + PERFORM + "v2/idp"] = IdentityProvider;

            _routes["POST " + WEB + "support"] = Support;
            _routes["POST " + WEB + "worksession/logevent"] = LogEvent;
            _routes["POST " + WEB + "request_deletion"] = RequestDeletion;

            _routes["GET " + UPDATE] = UpdateVersion;

            _routes["GET " + DOWNLOAD] = DownloadPackage;
        }

        #region start / stop

        /// <summary>
        /// Reads the given folders and starts listening; port 0 takes a free port.
        /// </summary>
        public void Start(int port, WebApiOptions options)
        {
            _options = options ?? new WebApiOptions();
            Accounts = new AccountStore(_options.TokenLifetimeSeconds, _options.Log);
            foreach (AccountSpec spec in _options.Accounts)
            {
                Accounts.Add(new Account
                {
                    Login = spec.Login,
                    Password = spec.Password,
                    FirstName = spec.FirstName,
                    LastName = spec.LastName,
                    State = spec.State
                });
            }
            _courses = new CourseLibrary(_options.CoursesFolder);
            _catalog = new CatalogLibrary(_options.CatalogFolder);
            foreach (ScoreSpec score in _options.Scores)
            {
                if (_courses.FindById(score.Course) == null || Accounts.Find(score.Login) == null)
                {
                    throw new ArgumentException("score for an unknown course or account: " + score.Course + ":" + score.Login);
                }
            }

            Port = port != 0 ? port : FindFreePort();
            Prefix = "http://127.0.0.1:" + Port.ToString(CultureInfo.InvariantCulture) + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            _loop = Task.Run(ListenLoop);
            Log("listening on " + Prefix + " (" + _courses.Courses.Count + " courses, " + _options.Accounts.Count + " accounts)");
        }

        public void Stop()
        {
            if (_listener == null)
            {
                return;
            }
            _listener.Stop();
            _listener.Close();
            try
            {
                _loop.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
                // The pending GetContext ends with an error when the listener closes.
            }
            _listener = null;
            _courses.Dispose();
            _catalog.Dispose();
        }

        /// <summary>
        /// The Config.data URL values that point the player at this server.
        /// </summary>
        public Dictionary<string, string> GetConfigUrls()
        {
            return new Dictionary<string, string>
            {
                { "WebAPI", Prefix + WEB },
                { "WebDownload", Prefix + DOWNLOAD },
                { "Perform", Prefix + PERFORM },
                { "CatalogServer", Prefix + "catalog/" },
                { "WebUpdate", Prefix + UPDATE },
                { "Manager", Prefix + "manager/" },
                { "PlayerOnline", Prefix + "online/" },
                { "Authentication", Prefix + AUTH }
            };
        }

        private static int FindFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task ListenLoop()
        {
            while (_listener != null && _listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (_listener == null || !_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            WebApiReply reply;
            string route = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath.TrimStart('/');
            try
            {
                WebApiRequest request = WebApiRequest.Read(context.Request);
                Func<WebApiRequest, WebApiReply> handler = FindRoute(request);
                if (handler == null)
                {
                    reply = WebApiReply.Error(404);
                }
                else
                {
                    lock (_lock)
                    {
                        reply = handler(request);
                    }
                }
            }
            catch (Exception e)
            {
                Log("error on " + route + ": " + e.Message);
                reply = WebApiReply.Error(500);
            }

            Log(route + " -> " + reply.Code);
            try
            {
                reply.Write(context.Response);
            }
            catch (HttpListenerException)
            {
                // The player gave up on the request (timeout or cancelled download).
            }
        }

        private Func<WebApiRequest, WebApiReply> FindRoute(WebApiRequest request)
        {
            if (_routes.TryGetValue(request.Method + " " + request.Path, out var handler))
            {
                return handler;
            }
            // Routes ending with '/' take the rest of the path as an id.
            foreach (KeyValuePair<string, Func<WebApiRequest, WebApiReply>> route in _routes)
            {
                string path = route.Key.Substring(route.Key.IndexOf(' ') + 1);
                if (path.EndsWith("/") && route.Key.StartsWith(request.Method + " ") && request.Path.StartsWith(path) && request.Path.Length > path.Length)
                {
                    request.Id = request.Path.Substring(path.Length);
                    return route.Value;
                }
            }
            return null;
        }

        private void Log(string line)
        {
            _options?.Log?.Invoke(line);
        }

        #endregion

        #region sign-in service

        /// <summary>
        /// Password grant: no or an unknown username gives 4015 (sign up; the player's probe reads it as
        /// the service being up), a known one without password 4011 (password asked) or 4014 (password to
        /// be set); with the right password 4012 (not activated), 4013 (password expired) or the tokens.
        /// Refresh grant: new tokens for a known refresh token, else 4017.
        /// </summary>
        private WebApiReply OAuthToken(WebApiRequest request)
        {
            string grant = request.Get("grant_type");
            if (grant == "refresh_token")
            {
                IssuedToken refreshed = Accounts.Refresh(request.Get("refresh_token"));
                return refreshed == null ? WebApiReply.Error(4017) : TokenReply(refreshed);
            }
            if (grant != "password")
            {
                return WebApiReply.Error(4001);
            }

            Account account = Accounts.Find(request.Get("username"));
            if (account == null)
            {
                return WebApiReply.Error(4015);
            }
            if (account.State == EAccountState.NoPassword)
            {
                return WebApiReply.Error(4014);
            }
            string password = request.Get("password");
            if (string.IsNullOrEmpty(password) || password != account.Password)
            {
                return WebApiReply.Error(4011);
            }
            if (account.State == EAccountState.NotActivated)
            {
                return WebApiReply.Error(4012);
            }
            if (account.State == EAccountState.PasswordExpired)
            {
                return WebApiReply.Error(4013);
            }
            Log("signed in: " + account.Login);
            return TokenReply(Accounts.IssueTokens(account));
        }

        private WebApiReply TokenReply(IssuedToken token)
        {
            return WebApiReply.Json(new Dictionary<string, object>
            {
                { "access_token", token.AccessToken },
                { "refresh_token", token.RefreshToken },
                { "expires_in", (int)Math.Max(0, Math.Round((token.ExpiresAt - DateTime.UtcNow).TotalSeconds)) },
                { "id_token", token.IdToken }
            });
        }

        /// <summary>
        /// New account, not activated until the code mailed to it is given back.
        /// </summary>
        private WebApiReply CreateAccount(WebApiRequest request)
        {
            string login = request.Get("login");
            string password = request.Get("password");
            if (string.IsNullOrWhiteSpace(login) || string.IsNullOrEmpty(password)
                || string.IsNullOrWhiteSpace(request.Get("first_name")) || string.IsNullOrWhiteSpace(request.Get("last_name")))
            {
                return WebApiReply.Error(4001);
            }
            if (Accounts.Find(login) != null)
            {
                return WebApiReply.Error(4004);
            }
            if (!AccountStore.PasswordIsValid(password))
            {
                return WebApiReply.Error(4016);
            }
            Accounts.Add(new Account
            {
                Login = login.Trim().ToLowerInvariant(),
                Password = password,
                FirstName = request.Get("first_name"),
                LastName = request.Get("last_name"),
                Civility = request.Get("civility"),
                Locale = request.Get("locale"),
                State = EAccountState.NotActivated
            });
            return WebApiReply.Ok();
        }

        private WebApiReply ActivateAccount(WebApiRequest request)
        {
            Account account = Accounts.Find(request.Get("login"));
            if (account == null)
            {
                return WebApiReply.Error(4015);
            }
            if (account.State != EAccountState.NotActivated || !AccountStore.CodeMatches(account.ActivationCode, request.Get("activation_code")))
            {
                return WebApiReply.Error(4020);
            }
            account.State = EAccountState.Active;
            account.ActivationCode = null;
            return WebApiReply.Ok();
        }

        private WebApiReply DefinePassword(WebApiRequest request)
        {
            Account account = Accounts.Find(request.Get("login"));
            if (account == null)
            {
                return WebApiReply.Error(4015);
            }
            if (!AccountStore.CodeMatches(account.ActivationCode, request.Get("activation_code")))
            {
                return WebApiReply.Error(4020);
            }
            string password = request.Get("password");
            if (!AccountStore.PasswordIsValid(password))
            {
                return WebApiReply.Error(4016);
            }
            account.Password = password;
            account.State = EAccountState.Active;
            account.ActivationCode = null;
            return WebApiReply.Ok();
        }

        private WebApiReply ResendCode(WebApiRequest request)
        {
            Account account = Accounts.Find(request.Get("login"));
            if (account == null)
            {
                return WebApiReply.Error(4015);
            }
            if (account.ActivationCode == null)
            {
                return WebApiReply.Error(4001);
            }
            Accounts.SendMail(account.Login, account.State == EAccountState.NoPassword ? "password definition code" : "activation code", account.ActivationCode);
            return WebApiReply.Ok();
        }

        private WebApiReply ForgotPasswordCode(WebApiRequest request)
        {
            Account account = Accounts.Find(request.Get("login"));
            if (account == null)
            {
                return WebApiReply.Error(4015);
            }
            Accounts.SendResetCode(account);
            return WebApiReply.Ok();
        }

        /// <summary>
        /// New password for the account a reset code was mailed to: 467 when the two passwords differ,
        /// 4016 for a password the rules refuse, 461 for a wrong code.
        /// </summary>
        private WebApiReply ForgotPasswordReset(WebApiRequest request)
        {
            string password = request.Get("password");
            if (string.IsNullOrEmpty(request.Get("code")) || string.IsNullOrEmpty(password))
            {
                return WebApiReply.Error(4001);
            }
            if (password != request.Get("confirm_password"))
            {
                return WebApiReply.Error(467);
            }
            if (!AccountStore.PasswordIsValid(password))
            {
                return WebApiReply.Error(4016);
            }
            Account account = Accounts.TakeResetCode(request.Get("code"));
            if (account == null)
            {
                return WebApiReply.Error(461);
            }
            SetNewPassword(account, password);
            return WebApiReply.Ok();
        }

        /// <summary>
        /// Change of a known password (also the way out of an expired one): 468 for a wrong old password,
        /// 466 when the new one is the same, 4016 for one the rules refuse.
        /// </summary>
        private WebApiReply UpdatePassword(WebApiRequest request)
        {
            Account account = Accounts.Find(request.Get("login"));
            if (account == null)
            {
                return WebApiReply.Error(4015);
            }
            string newPassword = request.Get("new_password");
            if (account.State == EAccountState.NoPassword || request.Get("old_password") != account.Password)
            {
                return WebApiReply.Error(468);
            }
            if (newPassword == account.Password)
            {
                return WebApiReply.Error(466);
            }
            if (!AccountStore.PasswordIsValid(newPassword))
            {
                return WebApiReply.Error(4016);
            }
            SetNewPassword(account, newPassword);
            return WebApiReply.Ok();
        }

        private static void SetNewPassword(Account account, string password)
        {
            account.Password = password;
            if (account.State == EAccountState.PasswordExpired || account.State == EAccountState.NoPassword)
            {
                account.State = EAccountState.Active;
                account.ActivationCode = null;
            }
        }

        private WebApiReply UserTempAuthCode(WebApiRequest request)
        {
            int error = Accounts.Resolve(request.Token, out Account account);
            if (error != 0)
            {
                return WebApiReply.Error(error);
            }
            var code = new TempAuthCode
            {
                Login = account.Login,
                Code = AccountStore.NewCode(),
                ExpiresAt = DateTime.UtcNow.AddMinutes(TEMP_AUTH_CODE_MINUTES)
            };
            TempAuthCodes.Add(code);
            return WebApiReply.Json(new Dictionary<string, object>
            {
                { "auth_code", code.Code },
                { "expire_at", code.ExpiresAt.ToString("o", CultureInfo.InvariantCulture) }
            });
        }

        #endregion

        #region course server (Perform)

        private WebApiReply Profile(WebApiRequest request)
        {
            int error = Accounts.Resolve(request.Token, out Account account);
            if (error != 0)
            {
                return WebApiReply.Error(error);
            }
            return WebApiReply.Json(new Dictionary<string, object>
            {
                { "firstName", account.FirstName },
                { "lastName", account.LastName },
                { "login", account.Login },
                // No profile pictures are kept: an empty image tells the player there is none.
                { "image", string.Empty }
            });
        }

        /// <summary>
        /// The courses folder as one organisation with one session (both named after the folder); each
        /// project folder is one experience.
        /// </summary>
        private WebApiReply Courses(WebApiRequest request)
        {
            int error = Accounts.Resolve(request.Token, out Account account);
            if (error != 0)
            {
                return WebApiReply.Error(error);
            }

            var organisations = new List<object>();
            if (_courses.Courses.Count > 0)
            {
                var experiences = new List<object>();
                foreach (Course course in _courses.Courses)
                {
                    experiences.Add(new Dictionary<string, object>
                    {
                        { "vpid", course.Id },
                        { "xpid", course.Number },
                        { "xpn", course.Name },
                        { "xpdesc", course.Description },
                        { "avai", true },
                        { "pstand", course.Standalone },
                        { "pand", course.Android },
                        { "pios", course.Ios },
                        { "pweb", course.Web },
                        { "xpsz", course.ZipSize },
                        { "xpsha", course.ZipSha1 },
                        { "leadb", _options.Scores.Exists(s => s.Course == course.Id) }
                    });
                }
                organisations.Add(new Dictionary<string, object>
                {
                    { "oid", 1 },
                    { "on", _courses.Name },
                    { "sess", new List<object> { new Dictionary<string, object> { { "sid", 1 }, { "sn", _courses.Name }, { "xp", experiences } } } }
                });
            }
            return WebApiReply.Json(new Dictionary<string, object> { { "orgs", organisations } });
        }

        private WebApiReply DownloadCourse(WebApiRequest request)
        {
            Course course = _courses.FindById(request.Id);
            return course == null ? WebApiReply.Error(404) : WebApiReply.File(course.ZipPath, "application/zip");
        }

        /// <summary>
        /// A course as a package to import from a link (com-sf-vtsplayer://import-vts?url=...):
        /// download/&lt;course folder&gt;.vts, without sign-in.
        /// </summary>
        private WebApiReply DownloadPackage(WebApiRequest request)
        {
            const string EXTENSION = ".vts";
            Course course = request.Id.EndsWith(EXTENSION) ? _courses.FindById(request.Id.Substring(0, request.Id.Length - EXTENSION.Length)) : null;
            return course == null ? WebApiReply.Error(404) : WebApiReply.File(course.ZipPath, "application/octet-stream");
        }

        private WebApiReply CourseThumbnail(WebApiRequest request)
        {
            Course course = _courses.FindByNumber(request.Id);
            if (course == null || course.ThumbnailPath == null)
            {
                return WebApiReply.Error(404);
            }
            string extension = Path.GetExtension(course.ThumbnailPath).ToLowerInvariant();
            return WebApiReply.File(course.ThumbnailPath, extension == ".png" ? "image/png" : "image/jpeg");
        }

        /// <summary>
        /// For each asked id the server has: its version, size and a release key for downloading it.
        /// </summary>
        private WebApiReply CatalogCheckAll(WebApiRequest request)
        {
            List<string> ids;
            try
            {
                ids = JsonSerializer.Deserialize<List<string>>(request.Get("list") ?? string.Empty);
            }
            catch (JsonException)
            {
                return WebApiReply.Error(4001);
            }

            var data = new List<object>();
            foreach (string id in ids)
            {
                CatalogItem item = _catalog.Find(id);
                if (item != null)
                {
                    data.Add(new Dictionary<string, object>
                    {
                        { "ObjectId", item.Id },
                        { "Version", item.Version },
                        { "ReleaseKey", _catalog.IssueReleaseKey(item) },
                        { "AssetSize", (double)item.PackSize }
                    });
                }
            }
            return WebApiReply.Json(new Dictionary<string, object> { { "Data", data } });
        }

        private WebApiReply CatalogDownload(WebApiRequest request)
        {
            CatalogItem item = _catalog.Find(request.Get("product_id"));
            if (item == null)
            {
                return WebApiReply.Error(404);
            }
            if (!_catalog.ReleaseKeyIsValid(request.Get("release_key"), item.Id))
            {
                return WebApiReply.Error(403);
            }
            return WebApiReply.File(item.PackPath, "application/octet-stream");
        }

        /// <summary>
        /// Places min to max (1-based, inclusive) of the scores given for the course, best first, with
        /// the caller's own place (0 when it has no score).
        /// </summary>
        private WebApiReply Leaderboard(WebApiRequest request)
        {
            int error = Accounts.Resolve(request.Token, out Account account);
            if (error != 0)
            {
                return WebApiReply.Error(error);
            }
            Course course = _courses.FindByNumber(request.Get("course_id"));
            if (course == null || request.Get("session_id") != "1")
            {
                return WebApiReply.Error(404);
            }

            List<ScoreSpec> scores = _options.Scores.FindAll(s => s.Course == course.Id);
            scores.Sort((a, b) => b.Score.CompareTo(a.Score));
            int min = Math.Max(1, request.GetInt("min", 1));
            int max = request.GetInt("max", scores.Count);

            var rows = new List<object>();
            int userPosition = 0;
            for (int i = 0; i < scores.Count; i++)
            {
                if (scores[i].Login == account.Login && userPosition == 0)
                {
                    userPosition = i + 1;
                }
                if (i + 1 >= min && i + 1 <= max)
                {
                    Account player = Accounts.Find(scores[i].Login);
                    rows.Add(new Dictionary<string, object>
                    {
                        { "first_name", player.FirstName },
                        { "last_name", player.LastName },
                        { "score", scores[i].Score }
                    });
                }
            }
            return WebApiReply.Json(new Dictionary<string, object>
            {
                { "user_position", userPosition },
                { "total_users", scores.Count },
                { "leaderboard", rows }
            });
        }

        private WebApiReply ProgressUpload(WebApiRequest request, string kind)
        {
            int error = Accounts.Resolve(request.Token, out Account account);
            if (error != 0)
            {
                return WebApiReply.Error(error);
            }
            if (string.IsNullOrEmpty(request.Get("data")))
            {
                return WebApiReply.Error(4001);
            }
            ProgressUploads.Add(new ProgressUpload
            {
                Kind = kind,
                Login = account.Login,
                Data = request.Get("data"),
                ProductId = request.Get("productId"),
                Version = request.Get("version"),
                Platform = request.Get("platform")
            });
            return WebApiReply.Ok();
        }

        /// <summary>
        /// Joins the session when the code is the one the server was started with; 4040 (organisation
        /// or session not found) otherwise.
        /// </summary>
        private WebApiReply InviteUser(WebApiRequest request)
        {
            int error = Accounts.Resolve(request.Token, out Account account);
            if (error != 0)
            {
                return WebApiReply.Error(error);
            }
            bool known = !string.IsNullOrEmpty(_options.SessionCode) && request.Get("session_code") == _options.SessionCode;
            return known ? WebApiReply.Ok() : WebApiReply.Error(4040);
        }

        /// <summary>
        /// The server knows no identity provider: 4001, which the player shows as an unknown one.
        /// </summary>
        private WebApiReply IdentityProvider(WebApiRequest request)
        {
            return WebApiReply.Error(4001);
        }

        #endregion

        #region web API

        private WebApiReply Support(WebApiRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.Get("subject")) || string.IsNullOrWhiteSpace(request.Get("body")))
            {
                return WebApiReply.Error(4001);
            }
            // Sent without being signed in is fine; an expired token is refreshed by the player first.
            if (Accounts.Resolve(request.Token, out Account account) == 4018)
            {
                return WebApiReply.Error(4018);
            }
            var message = new SupportMessage
            {
                Login = account?.Login ?? string.Empty,
                Subject = request.Get("subject"),
                Body = request.Get("body"),
                LogFile = request.Get("log_file")
            };
            SupportMessages.Add(message);
            Log("support message from " + (message.Login.Length > 0 ? message.Login : "(not signed in)") + ": " + message.Subject);
            return WebApiReply.Ok();
        }

        /// <summary>
        /// Trace events of a work session are kept. Traces of a licence are refused with 4001 (licence
        /// not found): the server knows no licence.
        /// </summary>
        private WebApiReply LogEvent(WebApiRequest request)
        {
            string session = request.Get("session_guid");
            if (string.IsNullOrEmpty(session) || string.IsNullOrEmpty(request.Get("event_data")))
            {
                return WebApiReply.Error(4001);
            }
            TraceUploads.Add(new TraceUpload { SessionGuid = session, EventData = request.Get("event_data") });
            return WebApiReply.Ok();
        }

        private WebApiReply RequestDeletion(WebApiRequest request)
        {
            int error = Accounts.Resolve(request.Token, out Account account);
            if (error != 0)
            {
                return WebApiReply.Error(error);
            }
            account.DeletionRequested = true;
            Log("deletion requested: " + account.Login);
            return WebApiReply.Ok();
        }

        #endregion

        #region update

        /// <summary>
        /// The current version and its link, for every application (app=player_2, player or application).
        /// </summary>
        private WebApiReply UpdateVersion(WebApiRequest request)
        {
            if (string.IsNullOrEmpty(_options.AppVersion))
            {
                return WebApiReply.Error(404);
            }
            return WebApiReply.Json(new Dictionary<string, object>
            {
                { "Link", string.IsNullOrEmpty(_options.UpdateLink) ? Prefix : _options.UpdateLink },
                { "Version", _options.AppVersion }
            });
        }

        #endregion
    }

    /// <summary>
    /// A received call: method, path under the server's root, and the GET and POST fields together.
    /// </summary>
    public class WebApiRequest
    {
        public string Method { get; private set; }
        public string Path { get; private set; }
        public NameValueCollection Fields { get; private set; }

        /// <summary>
        /// Access token: the last "token" field the player adds, or a bearer header (file downloads).
        /// </summary>
        public string Token { get; private set; }

        /// <summary>
        /// Rest of the path after a route ending with '/'.
        /// </summary>
        public string Id { get; set; }

        public static WebApiRequest Read(HttpListenerRequest request)
        {
            NameValueCollection fields = HttpUtility.ParseQueryString(request.Url.Query);
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                {
                    fields.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }

            string token = fields.GetValues("token")?[^1];
            string authorization = request.Headers["Authorization"];
            if (string.IsNullOrEmpty(token) && authorization != null && authorization.StartsWith("Bearer "))
            {
                token = authorization.Substring("Bearer ".Length);
            }

            return new WebApiRequest
            {
                Method = request.HttpMethod,
                Path = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/')),
                Fields = fields,
                Token = token
            };
        }

        public string Get(string name)
        {
            // A field given twice counts with its last value, as a form parser reads it.
            string[] values = Fields.GetValues(name);
            return values == null || values.Length == 0 ? null : values[^1];
        }

        public int GetInt(string name, int defaultValue)
        {
            return int.TryParse(Get(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// A reply: JSON text, a file, or an error code.
    /// </summary>
    public class WebApiReply
    {
        /// <summary>
        /// 200, or the error code sent in the body.
        /// </summary>
        public int Code { get; private set; }
        private int _status;
        private string _contentType;
        private byte[] _body;
        private string _filePath;

        public static WebApiReply Ok()
        {
            return Json(new Dictionary<string, object>());
        }

        public static WebApiReply Json(Dictionary<string, object> content)
        {
            return new WebApiReply
            {
                Code = 200,
                _status = 200,
                _contentType = "application/json",
                _body = Encoding.UTF8.GetBytes(JsonText.Write(content))
            };
        }

        /// <summary>
        /// Codes under 1000 are also the HTTP status; the service's own codes (4001...) go with 401 for
        /// token errors and 400 for the rest.
        /// </summary>
        public static WebApiReply Error(int code)
        {
            int status = code < 1000 ? code : (code == 4017 || code == 4018 ? 401 : 400);
            return new WebApiReply
            {
                Code = code,
                _status = status,
                _contentType = "application/json",
                _body = Encoding.UTF8.GetBytes(JsonText.Write(new Dictionary<string, object> { { "code", code } }))
            };
        }

        public static WebApiReply File(string path, string contentType)
        {
            return new WebApiReply { Code = 200, _status = 200, _contentType = contentType, _filePath = path };
        }

        public void Write(HttpListenerResponse response)
        {
            response.StatusCode = _status;
            response.ContentType = _contentType;
            if (_filePath != null)
            {
                using (FileStream file = System.IO.File.OpenRead(_filePath))
                {
                    response.ContentLength64 = file.Length;
                    file.CopyTo(response.OutputStream);
                }
            }
            else
            {
                response.ContentLength64 = _body.Length;
                response.OutputStream.Write(_body, 0, _body.Length);
            }
            response.OutputStream.Close();
        }
    }
}
