/*
 * Shows a string in a TMP_Text; writes pass through ToNonBreakingSpaces, and reads return the
 * converted text.
 */
using TMPro;
using UnityEngine;

namespace SYDENOR
{
    public class ObservableTMPText : ObservableBehaviour<string, TMP_Text>
    {
        public override string Value 
        {
            get => Target.text;
            set => Target.text = value.ToNonBreakingSpaces();
        }
    }
}
