// Stand-in for the product's web services: what the stand-in server has received (support messages, traces, uploads).
using System;

namespace WebApi
{
    /// <summary>
    /// A message sent with the support form.
    /// </summary>
    public class SupportMessage
    {
        /// <summary>
        /// Account of the token sent with it; empty when the sender was not signed in.
        /// </summary>
        public string Login { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string LogFile { get; set; }
    }

    /// <summary>
    /// Trace events of one work session.
    /// </summary>
    public class TraceUpload
    {
        public string SessionGuid { get; set; }
        public string EventData { get; set; }
    }

    /// <summary>
    /// A course access or a game result uploaded by the player; its data stays as the player
    /// encrypted it.
    /// </summary>
    public class ProgressUpload
    {
        /// <summary>
        /// "experience-access" or "scoring".
        /// </summary>
        public string Kind { get; set; }
        public string Login { get; set; }
        public string Data { get; set; }
        public string ProductId { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
    }

    /// <summary>
    /// A temporary sign-in code shown to the user.
    /// </summary>
    public class TempAuthCode
    {
        public string Login { get; set; }
        public string Code { get; set; }
        public DateTime ExpiresAt { get; set; }
    }
}
