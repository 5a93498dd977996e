/*
 * A Button that also tints a serialized list of extra graphics whenever its own state transition
 * runs. UpdateMultipleGraphics is static so other Selectables can share it. It works only with the
 * colour-tint transition and only while the object is active in the hierarchy. It picks the colour
 * for the state from the Selectable's colour block, scales it by the multiplier and cross-fades
 * each non-null graphic to it.
 */
using UI = UnityEngine.UI;
using UE = UnityEngine;
namespace SYDENOR
{
    public class UIMultiGraphicButton : UI.Button
    {
        [UE.SerializeField]
        private UI.Graphic[] _targetGraphics;

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
            // The base Selectable state is cast to ESelectionState by value, so the enum must keep
            // the same members in the same order.
            UpdateMultipleGraphics(this, _targetGraphics, (ESelectionState)state, instant);
        }

        /// <summary>
        /// Mirrors the five selection states in the order of the Selectable state enum, so a cast
        /// maps each state onto its match.
        /// </summary>
        public enum ESelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        public static void UpdateMultipleGraphics(UI.Selectable selectable, UI.Graphic[] targetGraphics, ESelectionState state, bool instant)
        {
            if (!selectable.gameObject.activeInHierarchy || selectable.transition != UI.Selectable.Transition.ColorTint)
            {
                return;
            }
            if (targetGraphics != null)
            {
                var colors = selectable.colors;
                UE.Color color;
                switch (state)
                {
                    case ESelectionState.Normal:
                        color = colors.normalColor;
                        break;
                    case ESelectionState.Highlighted:
                        color = colors.highlightedColor;
                        break;
                    case ESelectionState.Pressed:
                        color = colors.pressedColor;
                        break;
                    case ESelectionState.Selected:
                        color = colors.selectedColor;
                        break;
                    case ESelectionState.Disabled:
                        color = colors.disabledColor;
                        break;
                    default:
                        // A value outside the five states falls back to white before the
                        // multiplier is applied.
                        color = UE.Color.white;
                        break;
                }
                color *= colors.colorMultiplier;
                // An instant transition uses a zero duration, so the colour changes at once.
                float duration = instant ? 0f : colors.fadeDuration;
                foreach (var graphic in targetGraphics)
                {
                    // The two true arguments ignore time scale and include alpha in the fade; null
                    // entries in the array are skipped.
                    if (graphic != null)
                        graphic.CrossFadeColor(color, duration, true, true);
                }
            }
        }
    }
}
