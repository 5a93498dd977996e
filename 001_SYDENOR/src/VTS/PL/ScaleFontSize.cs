/*
 * Multiplies a text's font size by the player UI scale once at Start and rounds it to a whole
 * size: 14 at scale 1.25 gives 17.5, which rounds to 18.
 */
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    [RequireComponent(typeof(TMP_Text))]
    public class ScaleFontSize : MonoBehaviour
    {
        private void Start()
        {
            if (TryGetComponent<TMP_Text>(out var text))
                Apply(text);
        }

        public static void Apply(TMP_Text text)
        {
            if (text != null)
                text.fontSize = Mathf.RoundToInt(text.fontSize * VTSPlayer.UIScale);
        }
    }
}
