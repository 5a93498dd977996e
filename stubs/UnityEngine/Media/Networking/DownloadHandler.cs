// Stand-in for the Unity engine: download handlers, which receive the body of a web request.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Receives the body of a response. The request feeds it from its sending thread.
    /// </summary>
    public class DownloadHandler : IDisposable
    {
        /// <summary>
        /// True once the whole body arrived.
        /// </summary>
        internal bool isDone { get; private set; }

        /// <summary>
        /// Why the body could not be received or processed, or null.
        /// </summary>
        public string error { get; internal set; }

        /// <summary>
        /// The received bytes, or null for handlers that keep none.
        /// </summary>
        public byte[] data
        {
            get { return GetData(); }
        }

        /// <summary>
        /// The received bytes read as UTF-8, or null for handlers that keep none.
        /// </summary>
        public string text
        {
            get
            {
                byte[] bytes = GetData();
                return bytes == null ? null : Encoding.UTF8.GetString(bytes);
            }
        }

        internal virtual byte[] GetData()
        {
            return null;
        }

        /// <summary>
        /// Called before the first bytes, with the announced length if any.
        /// </summary>
        internal virtual void Begin(long? contentLength)
        {
        }

        internal virtual void Receive(byte[] buffer, int count)
        {
        }

        /// <summary>
        /// Called once the whole body arrived.
        /// </summary>
        internal void Complete()
        {
            CompleteContent();
            isDone = true;
        }

        internal virtual void CompleteContent()
        {
        }

        /// <summary>
        /// Called when the request failed or was aborted before the body was complete.
        /// </summary>
        internal virtual void Fail()
        {
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Keeps the body in memory.
    /// </summary>
    public class DownloadHandlerBuffer : DownloadHandler
    {
        private MemoryStream _buffer = new MemoryStream();

        internal override byte[] GetData()
        {
            lock (this)
            {
                return _buffer == null ? null : _buffer.ToArray();
            }
        }

        internal override void Receive(byte[] buffer, int count)
        {
            lock (this)
            {
                _buffer?.Write(buffer, 0, count);
            }
        }

        public override void Dispose()
        {
            lock (this)
            {
                _buffer = null;
            }
        }
    }

    /// <summary>
    /// Writes the body to a file as it arrives.
    /// </summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        private FileStream _stream;

        public DownloadHandlerFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// When true the file is deleted if the request fails or is aborted.
        /// </summary>
        public bool removeFileOnAbort { get; set; }

        internal override void Begin(long? contentLength)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(_path));
            Directory.CreateDirectory(directory);
            _stream = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        internal override void Receive(byte[] buffer, int count)
        {
            _stream.Write(buffer, 0, count);
        }

        internal override void CompleteContent()
        {
            CloseStream();
        }

        internal override void Fail()
        {
            CloseStream();
            if (removeFileOnAbort && File.Exists(_path))
            {
                File.Delete(_path);
            }
        }

        public override void Dispose()
        {
            CloseStream();
        }

        private void CloseStream()
        {
            lock (this)
            {
                if (_stream != null)
                {
                    _stream.Dispose();
                    _stream = null;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the body and reads it as an image into a Texture2D.
    /// </summary>
    public class DownloadHandlerTexture : DownloadHandlerBuffer
    {
        private Texture2D _texture;
        private bool _decoded;

        public DownloadHandlerTexture(bool readable)
        {
        }

        /// <summary>
        /// The image read from the body, or null when the body is not a PNG or JPEG image.
        /// Built on the main thread at first use.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (!_decoded && isDone)
                {
                    _decoded = true;
                    Texture2D texture = new Texture2D(2, 2);
                    if (texture.LoadImage(GetData()))
                    {
                        _texture = texture;
                    }
                }
                return _texture;
            }
        }

        /// <summary>
        /// The texture of a request made with UnityWebRequestTexture.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerTexture)www.downloadHandler).texture;
        }
    }

    /// <summary>
    /// Keeps the body and reads it as a sound into an AudioClip.
    /// </summary>
    public class DownloadHandlerAudioClip : DownloadHandlerBuffer
    {
        private readonly string _url;
        private readonly AudioType _audioType;
        private AudioClip _audioClip;
        private bool _decoded;

        internal DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            _url = url;
            _audioType = audioType;
        }

        /// <summary>
        /// The clip read from the body, or null when the body is no known sound format. Built on
        /// the main thread at first use.
        /// </summary>
        internal AudioClip audioClip
        {
            get
            {
                if (!_decoded && isDone)
                {
                    _decoded = true;
                    string name = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(_url ?? string.Empty));
                    _audioClip = AudioClip.FromFileData(name, GetData(), _audioType);
                }
                return _audioClip;
            }
        }

        /// <summary>
        /// The clip of a request made with UnityWebRequestMultimedia.
        /// </summary>
        public static AudioClip GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        }
    }

    /// <summary>
    /// Keeps the body and opens it as an AssetBundle.
    /// </summary>
    public class DownloadHandlerAssetBundle : DownloadHandlerBuffer
    {
        private readonly string _url;
        private AssetBundle _assetBundle;
        private bool _decoded;

        internal DownloadHandlerAssetBundle(string url, uint crc)
        {
            _url = url;
        }

        /// <summary>
        /// The bundle read from the body, or null when the body is not an asset bundle.
        /// </summary>
        internal AssetBundle assetBundle
        {
            get
            {
                if (!_decoded && isDone)
                {
                    _decoded = true;
                    string name = Path.GetFileName(Uri.UnescapeDataString(_url ?? string.Empty));
                    _assetBundle = AssetBundle.FromFileData(name, GetData());
                }
                return _assetBundle;
            }
        }

        /// <summary>
        /// The bundle of a request made with UnityWebRequestAssetBundle.
        /// </summary>
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;
        }
    }
}
