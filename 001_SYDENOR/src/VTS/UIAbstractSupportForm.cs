/*
 * Base for support forms. Subclasses supply the validation and the subject and body text. The base
 * checks input fields and blinks the ones that fail, dims and locks the whole form through a
 * CanvasGroup, and raises OnAllowSend for its listeners.
 */
using System;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS
{
    public abstract class UIAbstractSupportForm : MonoBehaviour
    {
        [SerializeField]
        private Sprite _errorSprite = default;

        /// <summary>
        /// Starts with an empty handler, so AllowSend can raise it without a null check.
        /// </summary>
        public event Action<bool> OnAllowSend = _ => { };

        public abstract bool Check();

        public abstract string GetMessageSubject();

        public abstract string GetMessageBody();

        public virtual void Init()
        {
        }

        protected bool CheckInputField(TMP_InputField inputField)
        {
            // Whitespace-only text counts as empty and triggers the error blink.
            if (string.IsNullOrWhiteSpace(inputField.text))
            {
                ShowError(inputField.gameObject);
                return false;
            }
            return true;
        }

        protected void ShowError(GameObject gameObject)
        {
            gameObject.Blink(Color.red.Pastel(0.6f).Lighter(), _errorSprite);
        }

        public void DeactivateInputs()
        {
            var canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            canvasGroup.interactable = false;
            // Alpha 0.75 marks the locked form as dimmed; AllowInputs restores full opacity and
            // interaction.
            canvasGroup.alpha = 0.75f;
        }

        public void AllowInputs()
        {
            var canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            canvasGroup.interactable = true;
            canvasGroup.alpha = 1f;
        }

        protected void AllowSend(bool value)
        {
            OnAllowSend(value);
        }
    }
}
