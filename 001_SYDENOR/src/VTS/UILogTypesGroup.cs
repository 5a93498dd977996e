/*
 * Shows one count per log type through parallel icon and label arrays, and dims the label and icon
 * of each zero count to 65% white.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UILogTypesGroup : MonoBehaviour
    {
        [SerializeField] private Image[] _icons = null;
        [SerializeField] private TMP_Text[] _labels = null;

        public void Set(int[] counts)
        {
            var alphaColor = Color.white.SetAlpha(0.65f);
            // Loops over counts, so both arrays need at least counts.Length entries; colors for
            // non-zero counts are left as they are.
            for (int i = 0; i < counts.Length; i++)
            {
                var count = counts[i];
                var label = _labels[i];

                label.text = count.ToString();
                if (count == 0)
                {
                    label.color = alphaColor;
                    _icons[i].color = alphaColor;
                }
            }
        }
    }
}
