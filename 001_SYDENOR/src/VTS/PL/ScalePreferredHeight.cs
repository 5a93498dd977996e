/*
 * Multiplies the layout element's preferred height by the player UI scale once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL
{
    [RequireComponent(typeof(LayoutElement))]
    public class ScalePreferredHeight : MonoBehaviour
    {
        private void Start()
        {
            if (TryGetComponent<LayoutElement>(out var layout))
                layout.preferredHeight *= VTSPlayer.UIScale;
        }
    }
}
