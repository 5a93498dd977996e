/*
 * Each button click flips _active, which starts false, and shows or hides the message object to
 * match, so the first click shows it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class DisplayWarningController : MonoBehaviour
    {
        [SerializeField]
        private Button _displayButton;
        [SerializeField]
        private GameObject _messageTodisplay;

        private bool _active;

        void Start()
        {
            _displayButton.AddListener(DisplayMessage);
        }

        private void DisplayMessage()
        {
            _active = !_active;
            _messageTodisplay.SetActive(_active);
        }
    }
}
