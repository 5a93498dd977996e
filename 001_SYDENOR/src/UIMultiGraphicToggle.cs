/*
 * A Toggle that also tints a serialized list of extra graphics on every state transition, using
 * the same shared routine as the multi-graphic button.
 */
using UI = UnityEngine.UI;
using UE = UnityEngine;
namespace SYDENOR
{
    public class UIMultiGraphicToggle : UI.Toggle
    {
        [UE.SerializeField]
        private UI.Graphic[] _targetGraphics;

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
            UIMultiGraphicButton.UpdateMultipleGraphics(this, _targetGraphics, (UIMultiGraphicButton.ESelectionState)state, instant);
        }
    }
}
