/*
 * Displays one console entry: a truncated title and subtitle, a copy button, and one
 * UIConsoleSubItem row for each child. It also counts the children per log type into LogTypes,
 * shows those counts in its own log-type group, and exposes them for UIConsoleManager to sum.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIConsoleItem : MonoBehaviour
    {
        [Header("Title bar")]
        [SerializeField] private TMP_Text _title = null;
        [SerializeField] private TMP_Text _subTitle = null;
        [SerializeField] private UILogTypesGroup _logTypes = null;
        [SerializeField] private Button _copyButton = null;

        [Header("Sub items")]
        [SerializeField] private Transform _subItemsList = null;

        public ConsoleItem Item { get; private set; }
        public int[] LogTypes { get; private set; }

        public void SetItem(ConsoleItem consoleItem)
        {
            Item = consoleItem;

            _title.text = TruncateText(Item.Title);
            _subTitle.text = TruncateText(Item.SubTitle);

            _copyButton.AddListener(Copy);

            // Sized by the enum count and indexed by each log type's int value, so every value
            // must be below that count.
            LogTypes = new int[EnumUtils.Count<ELogType>()];
            foreach (var subItem in Item.Children)
            {
                var uiSubItem = Prefabs.Instantiate<UIConsoleSubItem>();
                _subItemsList.AddChildNormalized(uiSubItem);
                uiSubItem.SetItem(subItem);
                LogTypes[(int)subItem.LogType]++;
            }

            _logTypes.Set(LogTypes);
        }

        public string TruncateText(string textToFormat)
        {
            // Text longer than 256 characters is cut and ends with "[...]".
            return textToFormat.TruncateWithSuffix(256, "[...]");
        }

        private void Copy()
        {
            // Copies the whole entry as text: its title line plus one line for each child.
            Utils.CopyStringToClipboard(Item.Serialize());
            ConsoleManager.ShowCopyConfirmation();
        }
    }
}
