using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SYDENOR
{
    /// <summary>
    /// Application-wide helpers: logs, cursor, clipboard, screen and platform, dates and versions,
    /// web addresses, and small conversions.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// File extension of the material files of the sceneries.
        /// </summary>
        public const string MaterialExtension = ".mat";

        /// <summary>
        /// Form in which dates are kept as text in data.
        /// </summary>
        const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

        static readonly HashSet<string> _sleepTimeoutDisablers = new HashSet<string>();
        static string _cursorOwner;

        #region Logs

        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void LogWarning(string message)
        {
            Debug.LogWarning(message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(message);
        }

        #endregion

        #region Application, screen and cursor

        /// <summary>
        /// Set from the configuration: full screen uses the exclusive mode when true, a
        /// borderless window otherwise.
        /// </summary>
        public static bool FullScreenModeConfig { get; set; }

        /// <summary>
        /// Two-letter upper-case code of the system language, e.g. "FR".
        /// </summary>
        public static string SystemLanguageCode
        {
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant(); }
        }

        /// <summary>
        /// Sets the cursor texture for owner; a null texture gives the system cursor. A named
        /// owner is remembered so that only it resets the cursor afterwards; an empty owner lets
        /// anyone reset it.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, string owner)
        {
            _cursorOwner = owner;
            Cursor.SetCursor(texture, hotspot, CursorMode.Auto);
        }

        /// <summary>
        /// Gives back the system cursor, unless another named owner has set the cursor since.
        /// </summary>
        public static void ResetCursor(string owner)
        {
            if (!string.IsNullOrEmpty(_cursorOwner) && _cursorOwner != owner)
            {
                return;
            }

            _cursorOwner = null;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        public static void CopyStringToClipboard(string text)
        {
            GUIUtility.systemCopyBuffer = text;
        }

        public static void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        /// <summary>
        /// Opens url with the application language added as the "lang" parameter.
        /// </summary>
        public static void OpenUrlWithLangParam(string url)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("lang", Loc.GetAppLanguage());
            OpenURL(FormatURLWithGetData(url, parameters));
        }

        public static void ExitApplication()
        {
            Application.Quit();
        }

        /// <summary>
        /// Full screen uses the mode chosen by FullScreenModeConfig. Unless forceApply is set,
        /// nothing is done when the screen already has that size and mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullScreen, bool forceApply)
        {
            FullScreenMode mode = !fullScreen ? FullScreenMode.Windowed
                : FullScreenModeConfig ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.FullScreenWindow;

            if (!forceApply && Screen.width == width && Screen.height == height && Screen.fullScreenMode == mode)
            {
                return;
            }

            Screen.SetResolution(width, height, mode);
        }

        /// <summary>
        /// The device is kept awake while at least one key has disabled the sleep timeout.
        /// </summary>
        public static void DisableSleepTimeout(string key)
        {
            _sleepTimeoutDisablers.Add(key);
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        /// <summary>
        /// Releases the key; the system setting comes back once no key is left.
        /// </summary>
        public static void EnableSleepTimeout(string key)
        {
            _sleepTimeoutDisablers.Remove(key);
            if (_sleepTimeoutDisablers.Count == 0)
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
            }
        }

        public static TMP_FontAsset CreateTMPFont(Font font)
        {
            return TMP_FontAsset.CreateFontAsset(font);
        }

        public static Texture2D CreateColoredTexture2D(int width, int height, Color color)
        {
            var texture = new Texture2D(width, height);
            var pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; ++i)
            {
                pixels[i] = color;
            }

            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// A new texture of the given size, sampled bilinearly from source.
        /// </summary>
        public static Texture2D ResizeTexture(Texture2D source, int width, int height)
        {
            var result = new Texture2D(width, height);
            var pixels = new Color[width * height];
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    pixels[y * width + x] = source.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);
                }
            }

            result.SetPixels(pixels);
            result.Apply();
            return result;
        }

        /// <summary>
        /// Folder name of a platform, as used under Libs/ (e.g. "Windows").
        /// </summary>
        public static string GetRuntimePlatformName(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "OSX";
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    return "Linux";
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                default:
                    return platform.ToString();
            }
        }

        public static string GetBundlePlatformCode()
        {
            return GetBundlePlatformCode(Application.platform);
        }

        /// <summary>
        /// Code naming the asset bundles built for a platform (e.g. "win").
        /// </summary>
        public static string GetBundlePlatformCode(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "osx";
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    return "linux";
                case RuntimePlatform.Android:
                    return "android";
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                case RuntimePlatform.WebGLPlayer:
                    return "webgl";
                default:
                    return "win";
            }
        }

        /// <summary>
        /// Name of the running platform sent to the web services.
        /// </summary>
        public static string GetPlatformWebKey()
        {
            if (AppInfos.WebGL)
            {
                return "WebGL";
            }

            if (AppInfos.Android)
            {
                return "Android";
            }

            if (AppInfos.IOS)
            {
                return "iOS";
            }

            return AppInfos.OSX ? "OSX" : "Windows";
        }

        /// <summary>
        /// Runs action on a worker thread; the coroutine yielding this waits, frame by frame, until
        /// the action ends. An exception of the action is logged.
        /// </summary>
        public static IEnumerator StartActionInThread(Action action)
        {
            Task task = Task.Run(action);
            while (!task.IsCompleted)
            {
                yield return null;
            }

            if (task.Exception != null)
            {
                LogError(task.Exception.InnerException.ToString());
            }
        }

        /// <summary>
        /// Starts file with arguments, hidden, with no console window.
        /// </summary>
        public static Process StartProcessWithoutConsoleWindow(string file, string arguments)
        {
            var startInfo = new ProcessStartInfo(file, arguments);
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            return Process.Start(startInfo);
        }

        #endregion

        #region Versions

        /// <summary>
        /// Compares dotted versions part by part as numbers ("5.10" is after "5.9"); a missing
        /// part counts as 0. Gives -1, 0 or 1.
        /// </summary>
        public static int CompareVersion(string version, string other)
        {
            int[] parts = GetVersionParts(version);
            int[] otherParts = GetVersionParts(other);
            for (int i = 0; i < Math.Max(parts.Length, otherParts.Length); ++i)
            {
                int a = i < parts.Length ? parts[i] : 0;
                int b = i < otherParts.Length ? otherParts[i] : 0;
                if (a != b)
                {
                    return a < b ? -1 : 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// major.minor.patch as one comparable number: "5.3.2" gives 5003002.
        /// </summary>
        public static int GetIntVersion(string version)
        {
            int[] parts = GetVersionParts(version);
            int result = 0;
            for (int i = 0; i < 3; ++i)
            {
                result = result * 1000 + (i < parts.Length ? parts[i] : 0);
            }

            return result;
        }

        /// <summary>
        /// The first three parts of a version: "5.3.2.117" gives "5.3.2".
        /// </summary>
        public static string GetShortVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return string.Empty;
            }

            string[] parts = version.Split('.');
            return string.Join(".", parts, 0, Math.Min(3, parts.Length));
        }

        /// <summary>
        /// Numbers of a dotted version; the digits leading each part count ("3b" gives 3).
        /// </summary>
        static int[] GetVersionParts(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return new int[0];
            }

            string[] texts = version.Trim().Split('.');
            var parts = new int[texts.Length];
            for (int i = 0; i < texts.Length; ++i)
            {
                Match match = Regex.Match(texts[i], @"^\d+");
                parts[i] = match.Success ? int.Parse(match.Value, CultureInfo.InvariantCulture) : 0;
            }

            return parts;
        }

        #endregion

        #region Dates and times

        /// <summary>
        /// Culture the dates of expressions are read with.
        /// </summary>
        public static CultureInfo DateCulture
        {
            get { return CultureInfo.GetCultureInfo("en-US"); }
        }

        public static DateTime Now
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// Local time for file names, e.g. "2024-04-23_14-05-09".
        /// </summary>
        public static string DateNowForFile
        {
            get { return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// UTC time for file names, in the form of DateNowForFile.
        /// </summary>
        public static string UtcNowForFile
        {
            get { return DateTime.UtcNow.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Numbers and dates are read and written the same way on every system locale.
        /// </summary>
        public static void ForceCultureToUS()
        {
            CultureInfo culture = CultureInfo.GetCultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }

        /// <summary>
        /// "m:ss", or "h:mm:ss" from one hour; negative times count as 0.
        /// </summary>
        public static string TimeToString(float seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, (int)seconds));
            if (time.TotalHours >= 1)
            {
                return ((int)time.TotalHours).ToString(CultureInfo.InvariantCulture) + ":" + time.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
            }

            return time.Minutes.ToString(CultureInfo.InvariantCulture) + ":" + time.ToString("ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Current time for the web services, "yyyy-MM-dd HH:mm:ss" (with milliseconds when asked),
        /// local unless forceUTC.
        /// </summary>
        public static string NowDateTimeForWeb(bool withMilliseconds = false, bool forceUTC = false)
        {
            DateTime now = forceUTC ? DateTime.UtcNow : DateTime.Now;
            return now.ToString(withMilliseconds ? DATE_FORMAT + ".fff" : DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date as kept in data: "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static string DateToString(DateTime date)
        {
            return date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a date kept by DateToString, or any date the current culture reads; other text
        /// gives DateTime.MinValue.
        /// </summary>
        public static DateTime ToDateTime(string date)
        {
            DateTime result;
            if (DateTime.TryParseExact(date, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                || DateTime.TryParse(date, CultureInfo.CurrentCulture, DateTimeStyles.None, out result)
                || DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Compares two dates given as text (read as by ToDateTime). Gives -1, 0 or 1.
        /// </summary>
        public static int CompareDate(string date, string other)
        {
            return Math.Sign(DateTime.Compare(ToDateTime(date), ToDateTime(other)));
        }

        /// <summary>
        /// Reads a date sent by the web services: a number is a Unix time in seconds ("0" gives
        /// 1970-01-01), in local time; other text is read as by ToDateTime.
        /// </summary>
        public static DateTime WebDateTimeToDateTime(string date)
        {
            long seconds;
            if (long.TryParse(date, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
            {
                return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
            }

            return ToDateTime(date);
        }

        /// <summary>
        /// The day as used in daily codes: "yyyyMMdd".
        /// </summary>
        public static string GetFormattedDate(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lower-case code of the day for prefix: the first 8 characters of the MD5 of prefix and
        /// the formatted date. Without a date, today is used.
        /// </summary>
        public static string GetDailyCode(string prefix, string formattedDate = null)
        {
            if (formattedDate == null)
            {
                formattedDate = GetFormattedDate(DateTime.Now);
            }

            return MD5(prefix + formattedDate).Substring(0, 8);
        }

        #endregion

        #region Maths

        /// <summary>
        /// Modulo always in [0, modulo), also for negative values: Mod(-1, 3) gives 2.
        /// </summary>
        public static int Mod(int value, int modulo)
        {
            int result = value % modulo;
            return result < 0 ? result + modulo : result;
        }

        public static float Mod(float value, float modulo)
        {
            float result = value % modulo;
            return result < 0 ? result + modulo : result;
        }

        /// <summary>
        /// Modulo centred on 0, in [-modulo / 2, modulo / 2): ModCentered(270, 360) gives -90.
        /// </summary>
        public static float ModCentered(float value, float modulo)
        {
            return Mod(value + modulo / 2f, modulo) - modulo / 2f;
        }

        /// <summary>
        /// True when min &lt;= value &lt;= max.
        /// </summary>
        public static bool IsBetween(int value, int min, int max)
        {
            return min <= value && value <= max;
        }

        /// <summary>
        /// True when min &lt;= value &lt;= max.
        /// </summary>
        public static bool IsBetween(float value, float min, float max)
        {
            return min <= value && value <= max;
        }

        public static bool IsNear(float a, float b, float epsilon)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// Goes from start to target as t goes from 0 to 1, easing the start (smoothIn), the end
        /// (smoothOut), both, or neither, with MathUtils' curves of power coeff.
        /// </summary>
        public static float SmoothInOut(float start, float target, float t, float coeff, bool smoothIn, bool smoothOut)
        {
            float alpha;
            if (smoothIn && smoothOut)
            {
                alpha = t < 0.5f ? MathUtils.SmoothIn(t * 2f, coeff) / 2f : 0.5f + MathUtils.SmoothOut(t * 2f - 1f, coeff) / 2f;
            }
            else if (smoothIn)
            {
                alpha = MathUtils.SmoothIn(t, coeff);
            }
            else if (smoothOut)
            {
                alpha = MathUtils.SmoothOut(t, coeff);
            }
            else
            {
                alpha = t;
            }

            return start + (target - start) * alpha;
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }

        public static bool IsEven(this int value)
        {
            return value % 2 == 0;
        }

        #endregion

        #region Conversions and checks

        /// <summary>
        /// "true"/"false" (any case) or a number (true when not 0); other text gives false.
        /// </summary>
        public static bool ToBool(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            value = value.Trim();
            bool result;
            if (bool.TryParse(value, out result))
            {
                return result;
            }

            int number;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number != 0;
        }

        public static bool ToBool(int value)
        {
            return value != 0;
        }

        /// <summary>
        /// The int of a value (a number, or a text holding one); null or other text gives 0.
        /// </summary>
        public static int ToInt(this object value)
        {
            if (value is string)
            {
                return TryConvertToInt32((string)value);
            }

            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The int written in text, or defaultValue when there is none. The text is read with the
        /// invariant culture, or with the current one when useCurrentCulture (text typed by the
        /// user).
        /// </summary>
        public static int TryConvertToInt32(this string text, int defaultValue = 0, bool useCurrentCulture = false)
        {
            int result;
            CultureInfo culture = useCurrentCulture ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
            if (text != null && int.TryParse(text.Trim(), NumberStyles.Integer, culture, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// The float written in text, or defaultValue when there is none. The text is read with
        /// the invariant culture, or with the current one when useCurrentCulture (text typed by
        /// the user).
        /// </summary>
        public static float TryConvertToFloat(this string text, float defaultValue = 0f, bool useCurrentCulture = false)
        {
            float result;
            CultureInfo culture = useCurrentCulture ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
            if (text != null && float.TryParse(text.Trim(), NumberStyles.Float, culture, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// Lower-case hexadecimal MD5 of the UTF-8 bytes of text.
        /// </summary>
        public static string MD5(string text)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            var builder = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        public static bool EmailIsValid(string email)
        {
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// True when every character of text is a hexadecimal digit; null gives false.
        /// </summary>
        public static bool CheckIfHexInString(string text)
        {
            return text != null && Regex.IsMatch(text, @"\A[0-9a-fA-F]*\z");
        }

        #endregion

        #region Web addresses

        /// <summary>
        /// The address as a Uri; null when text is not an absolute address.
        /// </summary>
        public static Uri GetURI(string text)
        {
            Uri uri;
            return Uri.TryCreate(text, UriKind.Absolute, out uri) ? uri : null;
        }

        /// <summary>
        /// The query parameters of uri, decoded, as text values. A key repeated keeps its last
        /// value; a null uri gives no parameters.
        /// </summary>
        public static Dictionary<string, object> GetURLParameters(Uri uri)
        {
            var parameters = new Dictionary<string, object>();
            if (uri == null || string.IsNullOrEmpty(uri.Query))
            {
                return parameters;
            }

            foreach (string pair in uri.Query.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }

                int equal = pair.IndexOf('=');
                string key = equal < 0 ? pair : pair.Substring(0, equal);
                string value = equal < 0 ? string.Empty : pair.Substring(equal + 1);
                parameters[StringUtils.DecodeFromWebData(key)] = StringUtils.DecodeFromWebData(value);
            }

            return parameters;
        }

        /// <summary>
        /// url followed by the escaped parameters of data, after '?' (or '&amp;' when url already
        /// has a query). No parameters leave url as it is.
        /// </summary>
        public static string FormatURLWithGetData(string url, Dictionary<string, string> data)
        {
            if (data == null || data.Count == 0)
            {
                return url;
            }

            var builder = new StringBuilder(url);
            char separator = url.Contains("?") ? '&' : '?';
            foreach (KeyValuePair<string, string> pair in data)
            {
                builder.Append(separator).Append(EscapeURL(pair.Key)).Append('=').Append(EscapeURL(pair.Value ?? string.Empty));
                separator = '&';
            }

            return builder.ToString();
        }

        public static string EscapeURL(string text)
        {
            return StringUtils.EncodeForWebData(text);
        }

        /// <summary>
        /// data as JSON, escaped to travel in a web request.
        /// </summary>
        public static string EscapedData(Dictionary<string, object> data)
        {
            return EscapeURL(Json.Serialize(data));
        }

        #endregion
    }
}
