/*
 * Support form with plain subject and body fields. Both fields are required, and their text is
 * returned unchanged as the message.
 */
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS
{
    public class UISimpleSupportForm : UIAbstractSupportForm
    {
        [SerializeField]
        private TMP_InputField _subjectField = default;
        [SerializeField]
        private TMP_InputField _bodyField = default;

        public override bool Check()
        {
            bool valid = CheckInputField(_subjectField);
            // Uses &= rather than &&, so the body is still checked, and blinks, when the subject
            // has already failed.
            valid &= CheckInputField(_bodyField);
            return valid;
        }

        public override string GetMessageSubject()
        {
            return _subjectField.text;
        }

        public override string GetMessageBody()
        {
            return _bodyField.text;
        }
    }
}
