using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace SYDENOR.Tests
{
    /// <summary>
    /// Each provider is pointed, through its Url, at a local listener that answers every request
    /// with the status and body a test sets, and keeps the last request.
    /// </summary>
    public class TextToSpeechTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly string _audioFile;

        private int _status = 200;
        private byte[] _answer = Encoding.ASCII.GetBytes("RIFF audio");
        private string _requestMethod;
        private Uri _requestUrl;
        private string _requestAuthorization;
        private string _requestBody;

        public TextToSpeechTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Serve);

            _folder = Path.Combine(Path.GetTempPath(), "TextToSpeechTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            _audioFile = Path.Combine(_folder, "line.wav");
        }

        private string BaseUrl { get; }

        public void Dispose()
        {
            _listener.Close();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ReadSpeaker_WritesTheAudioOfTheText()
        {
            var provider = new ReadSpeaker("application", "account key") { Url = BaseUrl + "a/produce" };

            Assert.Null(provider.CreateAudioFile(_audioFile, "Sophie#fr_FR", "Bonjour à tous"));

            Assert.Equal(_answer, File.ReadAllBytes(_audioFile));
            var query = HttpUtility.ParseQueryString(_requestUrl.Query);
            Assert.Equal("/a/produce", _requestUrl.AbsolutePath);
            Assert.Equal("account key", query["key"]);
            Assert.Equal("fr_fr", query["lang"]);
            Assert.Equal("Sophie", query["voice"]);
            Assert.Equal("Bonjour à tous", query["text"]);
        }

        [Fact]
        public void ServiceError_GivesErrorAndNoAudioFile()
        {
            _status = 500;
            var provider = new ReadSpeaker("application", "account key") { Url = BaseUrl };

            Assert.Equal(VoiceProvider.ERROR, provider.CreateAudioFile(_audioFile, "Sophie#fr_FR", "Bonjour"));
            Assert.False(File.Exists(_audioFile));
        }

        [Fact]
        public void IBM_AsksForItsVoiceWithItsAccount()
        {
            var provider = new IBM("application", "apikey", "secret") { Url = BaseUrl + "v1/synthesize" };

            Assert.Null(provider.CreateAudioFile(_audioFile, "en-US#AllisonV3Voice#0", "Hello"));

            Assert.Equal(_answer, File.ReadAllBytes(_audioFile));
            var query = HttpUtility.ParseQueryString(_requestUrl.Query);
            Assert.Equal("en-US_AllisonV3Voice", query["voice"]);
            Assert.Equal("Hello", query["text"]);
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("apikey:secret")), _requestAuthorization);
        }

        [Fact]
        public void Google_WritesTheDecodedAudioContent()
        {
            var audio = new byte[] { 1, 2, 3, 250 };
            _answer = Encoding.UTF8.GetBytes("{\"audioContent\":\"" + Convert.ToBase64String(audio) + "\"}");
            var provider = new Google("application", "login", "password") { Url = BaseUrl };

            Assert.Null(provider.CreateAudioFile(_audioFile, "fr-FR#fr-FR-Wavenet-A#2", "Bonjour"));

            Assert.Equal(audio, File.ReadAllBytes(_audioFile));
            Assert.Equal("POST", _requestMethod);
            var body = string.Concat(_requestBody.Where(c => !char.IsWhiteSpace(c)));
            Assert.Contains("\"text\":\"Bonjour\"", body);
            Assert.Contains("\"name\":\"fr-FR-Wavenet-A\"", body);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;

                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    _requestBody = reader.ReadToEnd();
                }

                _requestMethod = context.Request.HttpMethod;
                _requestUrl = context.Request.Url;
                _requestAuthorization = context.Request.Headers["Authorization"];
                context.Response.StatusCode = _status;
                context.Response.OutputStream.Write(_answer, 0, _answer.Length);
                context.Response.Close();
            }
        }
    }
}
