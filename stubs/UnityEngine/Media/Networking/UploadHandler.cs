// Stand-in for the Unity engine: upload handlers, the body of a web request.
using System;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Holds the body sent with a request.
    /// </summary>
    public class UploadHandler : IDisposable
    {
        /// <summary>
        /// The bytes to send.
        /// </summary>
        public byte[] data { get; protected set; }

        /// <summary>
        /// Content-Type sent with the body when the request sets none.
        /// </summary>
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Sends a fixed array of bytes.
    /// </summary>
    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
