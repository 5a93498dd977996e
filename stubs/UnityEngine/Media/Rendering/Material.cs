// Stand-in for the Unity engine: Material and Shader, holders of shader names, properties and keywords.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader, known by name only; property names map to stable ids.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();
        private static readonly List<string> PropertyNames = new List<string>();
        private static readonly HashSet<string> GlobalKeywords = new HashSet<string>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>
        /// The shader of that name; one instance per name.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!Shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                Shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>
        /// The id of a property name, the same for the whole run.
        /// </summary>
        public static int PropertyToID(string name)
        {
            int id;
            if (!PropertyIds.TryGetValue(name, out id))
            {
                id = PropertyNames.Count;
                PropertyNames.Add(name);
                PropertyIds[name] = id;
            }
            return id;
        }

        public static void DisableKeyword(string keyword)
        {
            GlobalKeywords.Remove(keyword);
        }
    }

    /// <summary>
    /// A shader with property values and keywords. Values are only kept; nothing is drawn.
    /// </summary>
    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTextureId = Shader.PropertyToID("_MainTex");

        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        /// <summary>
        /// A copy of another material, with its shader, values and keywords.
        /// </summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<int, float> value in source._floats)
            {
                _floats[value.Key] = value.Value;
            }
            foreach (KeyValuePair<int, Color> value in source._colors)
            {
                _colors[value.Key] = value.Value;
            }
            foreach (KeyValuePair<int, Texture> value in source._textures)
            {
                _textures[value.Key] = value.Value;
            }
            _keywords.UnionWith(source._keywords);
        }

        public Shader shader { get; set; }

        /// <summary>
        /// The main colour (_Color), white until set.
        /// </summary>
        public Color color
        {
            get
            {
                Color value;
                return _colors.TryGetValue(ColorId, out value) ? value : new Color(1f, 1f, 1f, 1f);
            }
            set { _colors[ColorId] = value; }
        }

        /// <summary>
        /// The main texture (_MainTex), or null.
        /// </summary>
        public Texture mainTexture
        {
            get
            {
                Texture value;
                return _textures.TryGetValue(MainTextureId, out value) ? value : null;
            }
            set { _textures[MainTextureId] = value; }
        }

        /// <summary>
        /// True when the material holds a value for the property. The shader's own property list is
        /// not known, so a property counts once it was given a value.
        /// </summary>
        public bool HasProperty(string name)
        {
            int id = Shader.PropertyToID(name);
            return _floats.ContainsKey(id) || _colors.ContainsKey(id) || _textures.ContainsKey(id);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            _floats[nameID] = value;
        }

        public float GetFloat(int nameID)
        {
            float value;
            return _floats.TryGetValue(nameID, out value) ? value : 0f;
        }

        /// <summary>
        /// Integers are kept as floats, as shaders hold them.
        /// </summary>
        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public void SetColor(string name, Color value)
        {
            _colors[Shader.PropertyToID(name)] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            _textures[Shader.PropertyToID(name)] = value;
        }

        public void EnableKeyword(string keyword)
        {
            _keywords.Add(keyword);
        }
    }
}
