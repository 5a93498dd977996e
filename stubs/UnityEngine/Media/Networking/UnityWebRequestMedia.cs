// Stand-in for the Unity engine: UnityWebRequestTexture, UnityWebRequestMultimedia and UnityWebRequestAssetBundle.
namespace UnityEngine.Networking
{
    /// <summary>
    /// Builds GET requests whose body is read as a Texture2D.
    /// </summary>
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(true), null);
        }
    }

    /// <summary>
    /// Builds GET requests whose body is read as an AudioClip.
    /// </summary>
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }

    /// <summary>
    /// Builds GET requests whose body is read as an AssetBundle.
    /// </summary>
    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, 0), null);
        }
    }
}
