/*
 * Multiplies the layout element's preferred width by the player UI scale once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL
{
    [RequireComponent(typeof(LayoutElement))]
    public class ScalePreferredWidth : MonoBehaviour
    {
        private void Start()
        {
            if (TryGetComponent<LayoutElement>(out var layout))
                layout.preferredWidth *= VTSPlayer.UIScale;
        }
    }
}
