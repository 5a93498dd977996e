// Stand-in for the Unity engine: upload handlers, the body of a web request.
namespace UnityEngine.Networking
{
    /// <summary>
    /// Holds the body sent with a request.
    /// </summary>
    public class UploadHandler
    {
        /// <summary>
        /// The bytes to send.
        /// </summary>
        internal byte[] data { get; set; }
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
