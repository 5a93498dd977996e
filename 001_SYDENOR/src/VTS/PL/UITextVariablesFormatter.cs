/*
 * Keeps a text component in step with a formatted text that embeds variables. SetFormattedText
 * subscribes to that text's variables store, records which variable names the text uses and
 * renders it once. A change to one of those names only sets a flag, so Update re-renders at most
 * once per frame however many changes arrive. OnDestroy drops the subscription.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR.VTS.PL {
    public class UITextVariablesFormatter : MonoBehaviour {
        private TMP_Text _uiText;
        private FormattedVariableText _formattedText;
        private VariablesManager _variablesManager;
        private System.Collections.Generic.HashSet<string> _neededVariableNames;
        private bool _needTextUpdate;

        public void SetFormattedText(FormattedVariableText formattedText) {
            _formattedText = formattedText;
            // Unsubscribing from the previous store first means that reassigning the text leaves
            // no old handler marking this component for update.
            if (_variablesManager != null) {
                _variablesManager.OnVariableChanged -= VariablesManager_OnVariableChanged;
            }
            _variablesManager = _formattedText.VariablesManager;
            _variablesManager.OnVariableChanged += VariablesManager_OnVariableChanged;
            _neededVariableNames = _formattedText.GetUsedVariables();
            UpdateText();
        }

        private void OnDestroy() {
            if (_variablesManager != null) {
                _variablesManager.OnVariableChanged -= VariablesManager_OnVariableChanged;
            }
        }

        void VariablesManager_OnVariableChanged(string name, object newValue) {
            if (_neededVariableNames.Contains(name)) {
                _needTextUpdate = true;
            }
        }

        private void Update() {
            if (_needTextUpdate) {
                UpdateText();
            }
        }

        private void UpdateText() {
            _needTextUpdate = false;
            if (_uiText == null) {
                var text = GetComponent<TMP_Text>();
                if (text != null) {
                    text.text = _formattedText.GetText();
                    return;
                }
                _uiText = GetComponent<TMP_Text>();
            }
            _uiText.text = _formattedText.GetText();
        }
    }
}
