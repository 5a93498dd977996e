/*
 * ProjectFont holds font settings set in the editor and hands them out as a new FontData on each
 * call. FontData builds a TextMeshPro font asset from the Normal font the first time TMPFont is
 * read, then reuses it.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR.VTS
{
    public class FontData
    {
        public Font Normal { get; private set; }
        public Font Light { get; private set; }
        public bool Accessibility { get; private set; }
        public bool SystemFont { get; private set; }

        private TMP_FontAsset _tmpFont;

        public FontData(Font normal, Font light, bool accessibility, bool systemFont)
        {
            Normal = normal;
            Light = light;
            Accessibility = accessibility;
            SystemFont = systemFont;
        }

        public bool HasLightFont
        {
            get
            {
                // False when there is no light font, or when it is the same font as Normal.
                return Light != null && Light != Normal;
            }
        }

        public TMP_FontAsset TMPFont
        {
            get
            {
                // The cache belongs to each FontData, and every GetFontData call returns a new
                // one, so each new instance builds its own asset on first access.
                if (_tmpFont == null)
                {
                    _tmpFont = Utils.CreateTMPFont(Normal);
                }
                return _tmpFont;
            }
        }
    }

    public class ProjectFont : MonoBehaviour
    {
        [SerializeField] private Font _normal;
        [SerializeField] private Font _light;
        [SerializeField] private bool _accessibility;
        [SerializeField] private bool _systemFont;

        public FontData GetFontData()
        {
            return new FontData(_normal, _light, _accessibility, _systemFont);
        }
    }
}
