using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SYDENOR
{
    public class ObservableInput : ObservableBehaviour<string, TMP_InputField>
    {
        public bool IsBoundToLocalizedProjectContent { get; set; }

        public override string Value 
        {
            get => Target.text;
            set 
            {
                // Writing only on a real change avoids resetting the caret while the user types
                // the same text.
                if(value != Target.text)
                {
                    // Keep focus by restarting edit  
                    if(Target.isFocused)
                    {
                        // Restarting the edit keeps the field focused after the text is replaced
                        // from code.
                        Target.DeactivateInputField(false);
                        Target.ActivateInputField();
                    }

                    Target.text = value;
                }
            }
        }
        
        protected override void OnInit()
        {
            // The source is updated only when editing ends, not per keystroke.
            Target.onEndEdit.AddListener(OnUpdateSource);
        }

        protected override void OnDestroy()
        {
            // Force an update on destroy since we can have this strange behaviour of an input beeing destroyed while active with a modified content and the onValue changed is not called
            // Happens mostly in the "edition" tool mostly when deleting a moving chain during a edition of link inputs
            try
            {
                // Pushes the last typed text, since a field destroyed while focused may never
                // raise onEndEdit.
                OnUpdateSource(Target.text);
            }
            catch
            {
                // Invalid input format fo example
            }

            // Called after the final push so the bind still exists while the text is sent.
            base.OnDestroy();
        }
    }
}
