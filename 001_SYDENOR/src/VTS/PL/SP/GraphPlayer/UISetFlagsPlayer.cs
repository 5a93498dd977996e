/*
 * Dialog for a set-flags block. The user types a hexadecimal code, and its bits set the block's
 * flags, or the default button keeps each flag's NewState. Pressing Enter while no field has focus
 * also validates. The panel opens and closes with a scale-and-fade tween. Close runs once, then
 * destroys the panel and fires output 0. Interrupt goes through Close as well.
 */
using System;
using SYDENOR.VTS.Graphs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
   public class UISetFlagsPlayer : UIPlayerBlock<PlayerSetFlagsBlock, SetFlagsBlock>
    {
        private const float CLOSED_SCALE = 0.85f;
        private const float ANIM_DURATION = 0.3f;

        [SerializeField] private TMP_Text _messageLabel;
        [SerializeField] private Button _validateButton;
        [SerializeField] private Button _defaultCodeButton;
        [SerializeField] private TMP_InputField _codeInputField;

        private bool _closed;

        protected override void OnInit()
        {
            UIUtils.ApplyShadow(transform.GetChild(0).GetComponent<RectTransform>(), EShadowType.Squared);
            // Starts small and transparent so the tween grows and fades it in.
            transform.SetLocalScale(CLOSED_SCALE);
            gameObject.SetTransparent();
            
            Tweener.Begin(gameObject, ANIM_DURATION).Scale(1f).Visible().Smooth();
            
            _messageLabel.VariableTextBindOrLoc(Model.Content, "SetFlag_EnterYourCode");
            _defaultCodeButton.AddListener(() => Validate(true));
            _validateButton.AddListener(() => Validate());
        }

        private void Update()
        {
            // Enter submits with the typed code, just like the validate button.
            if (ShortcutManager.UnfocusedEnter)
            {
                Validate();
            }
        }

        public override void Interrupt()
        {
            Close();
        }

        private void Validate(bool useDefaultCode = false)
        {
            string code = _codeInputField.text;
            string binaryCode = string.Empty;
            if (!useDefaultCode)
            {
                // Codes shorter than 4 characters, or failing the hex check, show an error. The
                // dialog then stays open.
                if (code.Length < 4 || !Utils.CheckIfHexInString(code))
                {
                    UIDialog.Show("SetFlag_WrongFormat");
                    return;
                }

                if (!string.IsNullOrEmpty(code))
                {
                    // Example: "000A" is 10, which gives binary "1010", padded to
                    // "0000000000001010".
                    binaryCode = Convert.ToString(Convert.ToInt64(code, 16), 2).PadLeft(16, '0');
                }
            }

            for (int i = 0; i < Model.Flags.Count; i++)
            {
                // Flags are read from last to first, so the last flag takes the rightmost (lowest)
                // bit. With flags A, B, C and "…1010", C gets 0, B gets 1 and A gets 0.
                FlagInfo flagInfo = Model.Flags[Model.Flags.Count - 1 - i];
                bool state;
                // Flags beyond the length of the binary string keep NewState. With the default
                // code the string is empty, so every flag does.
                if (i > binaryCode.Length - 1)
                {
                    state = flagInfo.NewState.Value;
                }
                else
                {
                    state = binaryCode[binaryCode.Length - 1 - i] == '1';
                }

                _sim.AssignVariable(Block, flagInfo.Key, state, false);
            }
            
            Close();
        }

        private void Close()
        {
            // The _closed guard stops Validate and Interrupt from destroying the panel or firing
            // the output twice.
            if (!_closed)
            {
                _closed = true;
                Tweener.Begin(gameObject, ANIM_DURATION).Scale(CLOSED_SCALE).Hidden().Smooth().SetCallback(() =>
                {
                    Destroy(gameObject);
                    // The output fires after the panel is destroyed, once the closing tween ends.
                    Block.TriggerOutput(0);
                });
            }
        }
    }
}
