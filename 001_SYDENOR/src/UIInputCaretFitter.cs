/*
 * At start, makes the input field's 'Caret' object, found under the text component's parent, fit
 * its parent rect through FitParentRect.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR
{
    [RequireComponent(typeof(TMP_InputField))]
    public class UIInputCaretFitter : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            var inputField = GetComponent<TMP_InputField>();
            Transform rect = inputField.textComponent.transform.parent.Find("Caret");
            rect.FitParentRect();
        }
    }
}
