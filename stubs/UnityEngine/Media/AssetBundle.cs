// Stand-in for the Unity engine: AssetBundle, recognised by its header; the engine assets inside are not read.
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// A packed set of engine assets (prefabs, clips, fonts...). The stand-in recognises a bundle
    /// file by its signature but cannot read the assets inside: it lists none.
    /// </summary>
    public class AssetBundle : Object
    {
        private bool _unloaded;

        private AssetBundle(string bundleName)
        {
            name = bundleName;
        }

        /// <summary>
        /// A bundle read from file data, or null when the data is no asset bundle.
        /// </summary>
        internal static AssetBundle FromFileData(string bundleName, byte[] data)
        {
            if (data == null || data.Length < 8)
            {
                return null;
            }
            string signature = Encoding.ASCII.GetString(data, 0, 8);
            if (!signature.StartsWith("UnityFS") && !signature.StartsWith("UnityWeb") && !signature.StartsWith("UnityRaw"))
            {
                return null;
            }
            return new AssetBundle(bundleName);
        }

        /// <summary>
        /// The assets of that type in the bundle; none can be read by the stand-in.
        /// </summary>
        public T[] LoadAllAssets<T>() where T : Object
        {
            if (_unloaded)
            {
                throw new System.InvalidOperationException("The AssetBundle '" + name + "' has been unloaded");
            }
            return new T[0];
        }

        /// <summary>
        /// Releases the bundle; its assets too when unloadAllLoadedObjects.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            _unloaded = true;
        }
    }
}
