/*
 * Shows a button that runs a supplied callback when clicked, and swaps between two label objects
 * to show whether it is selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class PlayerHomeButton : MonoBehaviour
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private GameObject _notSelectedLabel;
        [SerializeField]
        private GameObject _selectedLabel;

        public void SetActionOnclick(System.Action action)
        {
            _button.AddListener(() => { action.Invoke(); });
        }

        public void SetSelected(bool value)
        {
            // Exactly one of the two labels is active: SetSelected(true) shows the selected label
            // and hides the other one.
            _notSelectedLabel.SetActive(!value);
            _selectedLabel.SetActive(value);
        }
    }
}
