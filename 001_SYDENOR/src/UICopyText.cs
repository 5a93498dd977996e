/*
 * Mirrors a source input field's text into the TMP text and/or TMP input field on this object, and
 * shows _disableIfEmpty only while that text is non-empty.
 */
using TMPro;
using UnityEngine;

namespace SYDENOR
{
    public class UICopyText : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _source;
        [SerializeField] private GameObject _disableIfEmpty;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (_source != null)
            {
                _source.AddListener(UpdateObjectState);
                // Applies the source's current text at once instead of waiting for a change.
                UpdateObjectState(_source.text);
            }
        }

        private void UpdateObjectState(string value)
        {
            TMP_Text text = GetComponent<TMP_Text>();
            if (text)
            {
                text.text = value;
            }

            TMP_InputField input = GetComponent<TMP_InputField>();
            if (input)
            {
                input.text = value;
            }
            if (_disableIfEmpty)
            {
                _disableIfEmpty.SetActive(value != "");
            }
        }
    }
}
