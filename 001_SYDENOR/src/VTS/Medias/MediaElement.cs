/*
 * Wraps one entry of a project's media catalogue. Create ties each field of the entry's Data
 * dictionary to a typed property, using a default for any missing field, and keeps Type in step
 * with Path through a change subscription. The manager's loaders fill texture, preview, bytes and
 * clip, and Unload releases them. The import path is stored encrypted with keys cut from a pass
 * string, and that pass is checked against a stored MD5 hash.
 */
using System.IO;
using UnityEngine;

namespace SYDENOR.VTS.Medias
{
    public class MediaElement : DataObject, ISearchableItem
    {
        public const string PATH_KEY = "Path";
        public const string NAME_KEY = "Name";

        public Texture texture;
        public Texture2D preview;
        public byte[] bytes;
        public AudioClip clip;

        public StringData Name { get; private set; }
        public StringData Path { get; private set; }
        public StringData PassMD5 { get; private set; }
        public StringData AbsolutePathOnImport { get; private set; }
        public StringData ImportDate { get; private set; }
        public StringData ReimportDate { get; private set; }
        public StringData VariableName { get; private set; }
        public BoolData VideoAudio { get; private set; }
        public FloatData AudioVolume { get; private set; }
        public EMediaType Type { get; private set; }

        public bool IsLoaded { get { return texture != null || clip != null || bytes != null; } }

        #region Life cycle

        /// <summary>
        /// Each GetOrCreate ties a property to its key and uses the given default when the key is
        /// absent. Path must be bound before the subscription and before the first UpdatePath,
        /// because both read it.
        /// </summary>
        protected override void Create(bool isNew)
        {
            Name = Data.GetOrCreate(NAME_KEY, string.Empty);
            Path = Data.GetOrCreate(PATH_KEY, string.Empty);
            PassMD5 = Data.GetOrCreate("PassMD5", string.Empty);
            AbsolutePathOnImport = Data.GetOrCreate("ImportPath", string.Empty);
            ImportDate = Data.GetOrCreate("ImportDate", string.Empty);
            ReimportDate = Data.GetOrCreate("ReimportDate", string.Empty);
            VariableName = Data.GetOrCreate("VarName", string.Empty);
            VideoAudio = Data.GetOrCreate("VideoAudio", true);
            AudioVolume = Data.GetOrCreate("AudioVolume", 0.8f);

            Path.OnValueChanged += Path_OnValueChanged;

            UpdatePath();
        }

        public void DestroyElement()
        {
            Path.OnValueChanged -= Path_OnValueChanged;
            Type = EMediaType.None;
            texture = null;
            preview = null;
            clip = null;
        }

        private void Path_OnValueChanged(IObservableValue<string> sender, string oldValue, string newValue)
        {
            UpdatePath();
        }

        /// <summary>
        /// A "var:" path is an expression resolved at play time, not a file, so it has no extension
        /// to inspect and is always treated as an image. Any other path takes the type of its
        /// extension, or None when the extension is unknown.
        /// </summary>
        private void UpdatePath()
        {
            if (IsVariableMedia(Path.Value))
            {
                Type = EMediaType.Image;
            }
            else
            {
                Type = MediaManager.GetMediaType(Path.Value);
            }
        }

        /// <summary>
        /// The shared missing-media texture is skipped because the loader gives that one engine
        /// texture to every element that failed to load, and destroying it would break all of them.
        /// Only texture and clip are released; preview and bytes keep their references.
        /// </summary>
        public void Unload()
        {
            if (texture != null &&
                texture != EngineAssets.MissingMediaRaw)
            {
                Object.Destroy(texture);
                texture = null;
            }

            if (clip != null)
            {
                Object.Destroy(clip);
                clip = null;
            }
        }

        /// <summary>
        /// Type is tested as a flag set, so a filter of Image|Sound accepts an Image element.
        /// Extensions are matched as suffixes of the lowercased path, so they must be lowercase.
        /// Null accepts any extension; an empty array accepts none.
        /// </summary>
        public virtual bool Matches(EMediaType type, string[] extensions)
        {
            if ((Type & type) == 0)
                return false;

            if (extensions == null)
                return true;

            string path = Path.Value.ToLower();
            foreach (var ext in extensions)
            {
                if (path.EndsWith(ext))
                    return true;
            }

            return false;
        }

        #endregion

        public bool ValidSourcePath(string pass)
        {
            return Utils.MD5(pass) == PassMD5.Value;
        }

        /// <summary>
        /// The pass is cut into 8, 8 and 16 characters, so it needs at least 32 characters or
        /// Substring throws, and anything past the 32nd is ignored. SetSourcePath cuts its keys the
        /// same way, which lets this method decrypt what it stored.
        /// </summary>
        public string GetSourcePath(string pass)
        {
            var key1 = pass.Substring(0, 8);
            var key2 = pass.Substring(8, 8);
            var key3 = pass.Substring(16, 16);

            return Cryptography.Decrypt(AbsolutePathOnImport.Value, key1, key2, key3);
        }

        public void SetSourcePath(string path, string pass)
        {
            var key1 = pass.Substring(0, 8);
            var key2 = pass.Substring(8, 8);
            var key3 = pass.Substring(16, 16);

            AbsolutePathOnImport.Value = Cryptography.Encrypt(path, key1, key2, key3);
        }

        #region ISearchableItem

        public override string ToString()
        {
            return Name.Value;
        }

        /// <summary>
        /// The element's fields are lowercased but text is not, so matching is case-insensitive
        /// only when callers pass lowercase text.
        /// </summary>
        public bool Matches(string text)
        {
            return Name.Value.ToLower().Contains(text) ||
                   VariableName.Value.ToLower().Contains(text);
        }

        #endregion ISearchableItem

        #region variable

        public const string VAR_PREFIX = "var:";
        public static bool IsVariableMedia(string variable)
        {
            return variable.StartsWith(VAR_PREFIX);
        }

        #endregion

    }
}
