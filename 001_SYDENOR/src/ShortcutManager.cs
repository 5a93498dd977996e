/*
 * Tracks keyboard shortcut state as a persistent singleton. Update samples held Control, Shift and
 * Alt into static flags once per frame, while the KeyDown and KeyUp properties query Input
 * directly each time they are read. The held flags change only while an instance exists and its
 * Update runs. Active gates both paths: when false, the flags are cleared and the edge properties
 * return false. Combined checks join these flags with UI focus from the EventSystem and UIPopup.
 */
using UnityEngine;
using UnityEngine.EventSystems;



namespace SYDENOR
{
    public class ShortcutManager : PersistentSingleton<ShortcutManager>
    {
        public static bool CommandPressed { get; private set; }
        /// <summary>
        /// Unlike CommandPressed, this edge check does not treat F1 as Command in the editor.
        /// </summary>
        public static bool CommandKeyDown => Active && (Input.GetKeyDown(_leftCmdCode) || Input.GetKeyDown(_rightCmdCode));
        public static bool CommandKeyUp => Active && (Input.GetKeyUp(_leftCmdCode) || Input.GetKeyUp(_rightCmdCode));

        public static bool ShiftPressed { get; private set; }
        public static bool ShiftKeyDown => Active && (Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.LeftShift));
        public static bool ShiftKeyUp => Active && (Input.GetKeyUp(KeyCode.RightShift) || Input.GetKeyUp(KeyCode.LeftShift));

        public static bool AltPressed { get; private set; }
        public static bool AltKeyDown => Active && (Input.GetKeyDown(KeyCode.RightAlt) || Input.GetKeyDown(KeyCode.LeftAlt));
        public static bool AltKeyUp => Active && (Input.GetKeyUp(KeyCode.RightAlt) || Input.GetKeyUp(KeyCode.LeftAlt));

        public static bool EnterKeyDown => Active && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown("enter"));
        public static bool EnterKeyUp => Active && (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp("enter"));
        /// <summary>
        /// Requires that no UI element is selected, so Enter typed into a focused field does not
        /// trigger it.
        /// </summary>
        public static bool UnfocusedEnter => EnterKeyDown && NoSelectedObject;

        /// <summary>
        /// Exactly one of the three modifiers must be held; with Control and Shift both down, all
        /// three Single properties are false.
        /// </summary>
        public static bool SingleCommandPressed => CommandPressed && !ShiftPressed && !AltPressed;
        public static bool SingleShiftPressed => !CommandPressed && ShiftPressed && !AltPressed;
        public static bool SingleAltPressed => !CommandPressed && !ShiftPressed && AltPressed;

        /// <summary>
        /// The N key itself ignores Active, but CommandPressed is cleared while inactive, so this
        /// is false then as well.
        /// </summary>
        public static bool NewElementDown => CommandPressed && Input.GetKeyDown(KeyCode.N);
        public static bool NoSelectedObject => EventSystem.current.currentSelectedGameObject == null;
        /// <summary>
        /// True only when no UI element has focus and UIPopup reports no popup.
        /// </summary>
        public static bool ValidContextForShortcut => NoSelectedObject && UIPopup.NoPopup;

        /// <summary>
        /// The 0.01 threshold ignores tiny axis values, and Abs lets either scroll direction count.
        /// </summary>
        public static bool HasScroll => Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0.01f;

        public static bool Active { get; set; } = true;

        /// <summary>
        /// Command maps to Control on both sides; these codes feed every Command check.
        /// </summary>
        private static KeyCode _leftCmdCode = KeyCode.LeftControl;
        private static KeyCode _rightCmdCode = KeyCode.RightControl;

        private void Update()
        {
            if (Active)
            {
                // In the editor, holding F1 also counts as Command.
                CommandPressed = Input.GetKey(_leftCmdCode) || Input.GetKey(_rightCmdCode) || (Application.isEditor && Input.GetKey(KeyCode.F1));
                ShiftPressed = Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);
                AltPressed = Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt);
            }
            else
            {
                CommandPressed = false;
                ShiftPressed = false;
                AltPressed = false;
            }
        }

        public bool IsSingleKeyPressed(KeyCode key)
        {
            // Unlike the static checks, this is an instance method and does not read Active
            // directly, though the held modifiers are all false while inactive.
            return EventSystem.current.currentSelectedGameObject == null && Input.GetKeyDown(key) && !CommandPressed && !ShiftPressed && !AltPressed;
        }

        public static bool TryGetPressedNumber(out int number)
        {
            for (int i = 0; i < 10; i++)
            {
                // Alpha0 to Alpha9 are consecutive, so adding i walks the top-row digits; keypad
                // digits are not checked, and the lowest pressed digit wins.
                KeyCode keyCode = KeyCode.Alpha0 + i;
                if (Input.GetKeyDown(keyCode))
                {
                    // The difference equals i, so Alpha7 gives 7.
                    number = keyCode - KeyCode.Alpha0;
                    return true;
                }
            }

            // -1 signals that no digit went down this frame.
            number = -1;
            return false;
        }
    }
}
