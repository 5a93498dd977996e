/*
 * Watches key presses for a fixed sequence and runs a callback when the whole sequence is typed in
 * order. Create turns each character into a KeyCode by its character code, so "abc" becomes A, B,
 * C.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    public class CheatCode : MonoBehaviour
    {
        private List<KeyCode> _keys = new List<KeyCode>();
        /// <summary>
        /// Index of the next expected key. A wrong key resets it to 0, and so does completion, so
        /// the code can fire again. Update indexes _keys, so the code must not be empty.
        /// </summary>
        private int _currentKeyIndex;
        private System.Action _action;

        public static CheatCode Create(GameObject owner, string cheatCode, System.Action action)
        {
            CheatCode cheat = owner.AddComponent<CheatCode>();
            foreach (var c in cheatCode)
            {
                cheat._keys.Add((KeyCode)c);
            }            
            cheat._action = action;
            return cheat;
        }

        public void DontDestroy()
        {
            DontDestroyOnLoad(gameObject);
        }

        private void Update()
        {
            // Presses are ignored while any UI object is selected.
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
            {
                return;
            }
            if (Input.GetKeyDown(_keys[_currentKeyIndex]))
            {
                _currentKeyIndex++;
                if(_currentKeyIndex >= _keys.Count)
                {
                    _currentKeyIndex = 0;
                    _action?.Invoke();
                }
            }
            else if (Input.anyKeyDown)
            {
                _currentKeyIndex = 0;
            }
        }
    }
}
