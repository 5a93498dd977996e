// Stand-in for the Unity engine: UnityWebRequest, which hands the request on to System.Net.Http.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// One HTTP request (or a read of a local file:// URL). SendWebRequest sends it on a worker
    /// thread; isDone turns true once the response arrived, with result, responseCode, error and
    /// the download handler filled.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        internal const string kHttpVerbGET = "GET";
        internal const string kHttpVerbPOST = "POST";
        internal const string kHttpVerbDELETE = "DELETE";

        /// <summary>
        /// How a finished request ended.
        /// </summary>
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient SharedClient = CreateClient(null);

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly object _finishLock = new object();
        private CancellationTokenSource _cancellation;
        private volatile bool _isDone;
        private long _downloadedBytes;
        private long _expectedBytes = -1;
        private bool _sent;

        public UnityWebRequest(string url)
        {
            this.url = url;
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri.AbsoluteUri, method, downloadHandler, uploadHandler)
        {
        }

        public string url { get; set; }

        internal string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public CertificateHandler certificateHandler { get; set; }

        public bool isDone
        {
            get { return _isDone; }
        }

        public Result result { get; private set; }

        /// <summary>
        /// The HTTP status of the response, 0 until one arrived.
        /// </summary>
        public long responseCode { get; private set; }

        /// <summary>
        /// Why the request failed, or null when it succeeded.
        /// </summary>
        public string error { get; private set; }

        /// <summary>
        /// Part of the body received, 0 to 1; 0.5 while the length is unknown.
        /// </summary>
        public float downloadProgress
        {
            get
            {
                if (_isDone)
                {
                    return 1f;
                }
                long expected = Interlocked.Read(ref _expectedBytes);
                if (expected <= 0)
                {
                    return _sent ? 0.5f : 0f;
                }
                return Math.Min(1f, Interlocked.Read(ref _downloadedBytes) / (float)expected);
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            // This stub takes a header at any time. Unity throws once the request has been sent.
            _requestHeaders[name] = value;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        /// <summary>
        /// A POST of the form's fields, with the form's headers.
        /// </summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (KeyValuePair<string, string> header in formData.headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
            return request;
        }

        /// <summary>
        /// Escapes a string for use in a URL, spaces as '+'.
        /// </summary>
        public static string EscapeURL(string s)
        {
            return s == null ? null : WebUtility.UrlEncode(s);
        }

        /// <summary>
        /// Starts the request. The returned operation can be yielded from a coroutine.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its state cannot be changed");
            }
            _sent = true;
            result = Result.InProgress;
            _cancellation = new CancellationTokenSource();
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(() => RunAsync(_cancellation.Token));
            return operation;
        }

        /// <summary>
        /// Stops a request in progress: it ends at once with a connection error, and a download
        /// handler told to remove its file on abort removes it once the sending thread stops.
        /// </summary>
        public void Abort()
        {
            if (!_sent || _isDone)
            {
                return;
            }
            Finish(Result.ConnectionError, "Request aborted");
            try
            {
                _cancellation?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            Abort();
            // Only the download handler is disposed here. Unity's Dispose also disposes the upload
            // and certificate handlers by default.
            downloadHandler?.Dispose();
        }

        private async Task RunAsync(CancellationToken token)
        {
            try
            {
                if (IsLocalFile(url))
                {
                    ReadLocalFile();
                }
                else
                {
                    await SendHttpAsync(token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, "Request aborted");
                downloadHandler?.Fail();
            }
            catch (HttpRequestException e)
            {
                Finish(Result.ConnectionError, DescribeConnectionError(e));
                downloadHandler?.Fail();
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, e.Message);
                downloadHandler?.Fail();
            }
        }

        private async Task SendHttpAsync(CancellationToken token)
        {
            HttpClient client = certificateHandler == null ? SharedClient : CreateClient(certificateHandler);
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler != null && uploadHandler.data != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                        message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                    }
                    foreach (KeyValuePair<string, string> header in _requestHeaders)
                    {
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        {
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }

                    using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        Interlocked.Exchange(ref _expectedBytes, response.Content.Headers.ContentLength ?? -1);
                        if (downloadHandler != null)
                        {
                            downloadHandler.Begin(response.Content.Headers.ContentLength);
                            using (Stream body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                            {
                                byte[] buffer = new byte[81920];
                                int read;
                                while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                                {
                                    downloadHandler.Receive(buffer, read);
                                    Interlocked.Add(ref _downloadedBytes, read);
                                }
                            }
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            downloadHandler?.Complete();
                            Finish(Result.Success, null);
                        }
                        else
                        {
                            // An error response keeps its body (servers put their message there).
                            if (downloadHandler is DownloadHandlerFile)
                            {
                                downloadHandler.Fail();
                            }
                            else
                            {
                                downloadHandler?.Complete();
                            }
                            Finish(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase);
                        }
                    }
                }
            }
            finally
            {
                if (client != SharedClient)
                {
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads a file:// URL (or a plain path) into the download handler.
        /// </summary>
        private void ReadLocalFile()
        {
            string path = LocalPath(url);
            if (!File.Exists(path))
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host");
                downloadHandler?.Fail();
                return;
            }
            byte[] bytes = File.ReadAllBytes(path);
            Interlocked.Exchange(ref _expectedBytes, bytes.Length);
            if (downloadHandler != null)
            {
                downloadHandler.Begin(bytes.Length);
                downloadHandler.Receive(bytes, bytes.Length);
                downloadHandler.Complete();
            }
            Interlocked.Exchange(ref _downloadedBytes, bytes.Length);
            responseCode = 200;
            Finish(Result.Success, null);
        }

        private void Finish(Result ending, string message)
        {
            lock (_finishLock)
            {
                if (_isDone)
                {
                    return;
                }
                result = ending;
                error = message;
                _isDone = true;
            }
        }

        private static bool IsLocalFile(string url)
        {
            return url != null && (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) || !url.Contains("://"));
        }

        private static string LocalPath(string url)
        {
            if (!url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }
            string path = url.Substring("file:".Length);
            if (path.StartsWith("//"))
            {
                path = path.Substring(2);
            }
            // "file:///C:/..." names a Windows drive after the third slash.
            if (path.Length > 2 && path[0] == '/' && path[2] == ':')
            {
                path = path.Substring(1);
            }
            if (!File.Exists(path))
            {
                string unescaped = Uri.UnescapeDataString(path);
                if (File.Exists(unescaped))
                {
                    return unescaped;
                }
            }
            return path;
        }

        private static string DescribeConnectionError(HttpRequestException e)
        {
            SocketException socketError = e.InnerException as SocketException;
            if (socketError != null && (socketError.SocketErrorCode == SocketError.HostNotFound || socketError.SocketErrorCode == SocketError.TryAgain || socketError.SocketErrorCode == SocketError.NoData))
            {
                return "Cannot resolve destination host";
            }
            if (e.InnerException is System.Security.Authentication.AuthenticationException)
            {
                return "Unable to complete SSL connection";
            }
            return "Cannot connect to destination host";
        }

        private static HttpClient CreateClient(CertificateHandler certificates)
        {
            SocketsHttpHandler handler = new SocketsHttpHandler();
            handler.AutomaticDecompression = DecompressionMethods.All;
            if (certificates != null)
            {
                // With a handler set, this stub accepts any certificate that passes the system's
                // checks without asking the handler, and consults the handler only on a policy
                // error. In Unity, a certificate handler replaces the default validation and
                // decides every certificate.
                handler.SslOptions = new SslClientAuthenticationOptions
                {
                    RemoteCertificateValidationCallback = (sender, certificate, chain, errors) =>
                        errors == SslPolicyErrors.None || (certificate != null && certificates.ValidateCertificateNative(certificate.GetRawCertData()))
                };
            }
            HttpClient client = new HttpClient(handler);
            client.Timeout = Timeout.InfiniteTimeSpan;
            return client;
        }
    }

    /// <summary>
    /// The pending send of a UnityWebRequest; done when the request is.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        internal UnityWebRequest webRequest { get; private set; }

        internal override bool isDone
        {
            get
            {
                if (!webRequest.isDone)
                {
                    return false;
                }
                SetDone();
                return true;
            }
        }
    }
}
