/*
 * Popup that lists every ConsoleManager item. On Awake it builds one UIConsoleItem per item and
 * sums their per-type counts into the top log-type group. It also wires up plain-text copy, clear
 * after confirmation, and search. The open popup is exposed through a static Instance, and
 * clearing empties the shared ConsoleManager list as well as the UI.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIConsoleManager : UIPopup
    {
        [Header("Top options bar")]
        [SerializeField] private TMP_InputField _searchField = null;
        [SerializeField] private Button _copyButton = null;
        [SerializeField] private Button _clearButton = null;
        [SerializeField] private UILogTypesGroup _logTypes = null;

        [Header("Main list")]
        [SerializeField] private Transform _consoleItemsList = null;

        public static UIConsoleManager Instance
        {
            get;
            private set;
        }

        private ConsoleManager _consoleManager;
        private List<UIConsoleItem> _uiItems = new List<UIConsoleItem>();

        private void Awake()
        {
            // Set on Awake and reset to null on OnDestroy, so it is null whenever no popup is
            // open.
            Instance = this;

            _consoleManager = ConsoleManager.Instance;

            CreateUIConsoleItems();

            // Passes false, so the copied history is plain text rather than encrypted.
            _copyButton.AddListener(()=>_consoleManager.CopyToClipboard(false));
            _clearButton.AddListener(ConfirmationAndClear);
            _searchField.AddListener(OnSearch);
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        private void CreateUIConsoleItems()
        {
            _uiItems = new List<UIConsoleItem>();
            var logTypesCounts = GetEmptyLogTypesCount();
            foreach (var item in _consoleManager.ConsoleItems)
            {
                var uiItem = Prefabs.Instantiate<UIConsoleItem>();
                _consoleItemsList.AddChildNormalized(uiItem);
                uiItem.SetItem(item);
                _uiItems.Add(uiItem);

                // Sums element by element; items with counts [1,0,2] and [0,3,1] give [1,3,3].
                for (int i = 0; i < logTypesCounts.Length; i++)
                {
                    logTypesCounts[i] += uiItem.LogTypes[i];
                }
            }

            _logTypes.Set(logTypesCounts);
        }

        private void ConfirmationAndClear()
        {
            // Clear runs only if the user confirms.
            UIDialog.ShowConfirmation("Console_ClearConfirmation", Clear);
        }

        private void Clear()
        {
            // Empties the shared manager's list, so items cleared here are gone for good and are
            // not shown when the popup is built again.
            _consoleManager.ConsoleItems.Clear();
            _consoleItemsList.DestroyAllChildren();
            _uiItems.Clear();
            _logTypes.Set(GetEmptyLogTypesCount());
        }

        private int[] GetEmptyLogTypesCount()
        {
            return new int[EnumUtils.Count<ELogType>()];
        }

        #region search
        private void OnSearch(string searchedText)
        {
            // The search text is lowercased once here, because ConsoleItem.Matches lowercases only
            // the item texts. An empty search matches every item, so clearing the field shows them
            // all again.
            searchedText = searchedText.ToLower();
            foreach (var item in _uiItems)
            {
                item.gameObject.SetActive(item.Item.Matches(searchedText));
            }
        }
        #endregion
    }
}
