/*
 * Row for one console sub-entry. The icon sprite and color are picked from two parallel inspector
 * arrays by the log type's int value, the title and message are truncated, and a copy button
 * copies the message.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIConsoleSubItem : MonoBehaviour
    {
        #region inspector
        [SerializeField] private Image _icon = null;
        [SerializeField] private Sprite[] _logTypeIcons = null;

        [SerializeField] private Color[] _logTypeColors = null;

        [SerializeField] private TMP_Text _title = null;
        [SerializeField] private TMP_Text _message = null;

        [SerializeField] private Button _copyButton = null;
        #endregion

        private ConsoleSubItem _subItem;

        public void SetItem(ConsoleSubItem subItem)
        {
            _subItem = subItem;
            var logType = (int)subItem.LogType;

            // Both arrays need an entry at every log type index used.
            _icon.sprite = _logTypeIcons[logType];
            _icon.color = _logTypeColors[logType];

            _title.text = TruncateText(subItem.Title);
            _message.text = TruncateText(subItem.Message);

            _copyButton.AddListener(Copy);
        }

        public string TruncateText(string textToFormat)
        {
            // Cut at 256 characters with a "[...]" suffix.
            return textToFormat.TruncateWithSuffix(256, "[...]");
        }

        private void Copy()
        {
            // Passing false copies only the message, without the bracketed title.
            Utils.CopyStringToClipboard(_subItem.Serialize(false));
            ConsoleManager.ShowCopyConfirmation();
        }
    }
}
