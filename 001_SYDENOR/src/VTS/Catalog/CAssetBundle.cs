/*
 * Extends catalog assets with a loaded bundle object and with bundle file paths. Each bundle file
 * sits beside the data file, uses the .vtsres extension and may be tagged with a platform code.
 * The public path overloads resolve a platform code through Utils and share one private builder.
 * AllFilesExists requires a bundle for each of four platforms, and Dispose releases whatever
 * object is held.
 */
using UnityEngine;

namespace SYDENOR.VTS.Catalog
{
    public abstract class CAssetBundle : CAsset
    {
        public const string BUNDLE_EXTENSION = ".vtsres";
        public Object bundle;

        public string GetBundlePath(bool relative = false)
        {
            var platformCode = Utils.GetBundlePlatformCode();
            return GetBundlePath(platformCode, relative);
        }

        public string GetBundlePath(RuntimePlatform platform, bool relative = false)
        {
            var platformCode = Utils.GetBundlePlatformCode(platform);
            return GetBundlePath(platformCode, relative);
        }

        /// <summary>
        /// With the data path "car.json", this gives "car_&lt;code&gt;.vtsres" when
        /// PlateformDependant is true and "car.vtsres" otherwise.
        /// </summary>
        private string GetBundlePath(string bundlePlatformCode, bool relative = false)
        {
            var dataPath = GetDataPath(relative).ForceSlashes();
            var suffix = PlateformDependant()? "_"+ bundlePlatformCode : "";
            return dataPath.Replace(System.IO.Path.GetExtension(dataPath), suffix + BUNDLE_EXTENSION);
        }

        public override bool AllFilesExists()
        {
            // Absolute paths are checked, so the result depends on SourceFolder. The first missing
            // file makes the method return false at once.
            var preferredPlatforms = new[] { RuntimePlatform.WindowsPlayer, RuntimePlatform.Android, RuntimePlatform.IPhonePlayer, RuntimePlatform.WebGLPlayer };
            foreach (var platform in preferredPlatforms)
            {
                if (System.IO.File.Exists(GetBundlePath(platform)) == false) return false;
            }
            return base.AllFilesExists();
        }

        /// <summary>
        /// An AssetBundle is unloaded, with the flag passed on; any other object is destroyed. The
        /// field is cleared in both cases.
        /// </summary>
        public void Dispose(bool unloadLoadedObjects = true)
        {
            var bundle = this.bundle as AssetBundle;
            if (bundle != null)
            {
                bundle.Unload(unloadLoadedObjects);
            }
            else
            {
                Object.Destroy(this.bundle);
            }

            this.bundle = null;
        }
    }
}
