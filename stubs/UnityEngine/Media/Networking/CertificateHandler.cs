// Stand-in for the Unity engine: CertificateHandler, the server-certificate check of a web request.
namespace UnityEngine.Networking
{
    /// <summary>
    /// Decides whether a server certificate is accepted. Without a handler the system check applies.
    /// </summary>
    public class CertificateHandler
    {
        /// <summary>
        /// Returns true to accept the certificate (raw DER bytes). The base refuses.
        /// </summary>
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        internal bool ValidateCertificateNative(byte[] certificateData)
        {
            return ValidateCertificate(certificateData);
        }
    }
}
