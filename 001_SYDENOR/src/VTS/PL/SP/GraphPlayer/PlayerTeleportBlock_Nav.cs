/*
 * Teleport menu UI: a slide-out panel listing one item per registered teleport block, with a badge
 * counting entries added while it was closed. Selecting an item checks the block's return point,
 * fires that block's output 0, clears the selection and toggles the panel.
 */
using SYDENOR.VTS.Graphs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UITeleportItem : MonoBehaviour
    {
        [SerializeField]
        Button _button = null;
        [SerializeField]
        TMP_Text _nameField = null;
        [SerializeField]
        GameObject _activeOnSelect = null;

        /// <summary>
        /// Shared across all items, so at most one item is selected at a time.
        /// </summary>
        public static UITeleportItem Selected { get; private set; }

        public PlayerTeleportBlock Block { get; private set; }

        public void Init(string label, PlayerTeleportBlock returnPoint)
        {
            Block = returnPoint;

            _nameField.text = label;
            _button.AddListener(Select);
            if (_activeOnSelect != null)
                _activeOnSelect.SetActive(false);
        }

        /// <summary>
        /// Reselecting the current item does nothing. Otherwise the previous item is deselected,
        /// this one is disabled and the menu is notified.
        /// </summary>
        public void Select()
        {
            if (Selected == this)
                return;

            if (Selected != null)
                Selected.Deselect();

            Selected = this;
            if (_activeOnSelect != null)
            {
                _activeOnSelect.SetActive(true);
            }
            _button.interactable = false;
            Singleton<UITeleportMenu>.Instance.Select(this);
        }

        public void Deselect()
        {
            if (_activeOnSelect)
                _activeOnSelect.SetActive(false);
            _button.interactable = true;
            Selected = null;
        }
    }

    public class UITeleportMenu : Singleton<UITeleportMenu>
    {
        [SerializeField]
        GameObject _navigationPanel = null;
        [SerializeField]
        Button _displayButton = null;
        [SerializeField]
        Transform _layout = null;
        [SerializeField]
        GameObject _newElementActive = null;
        [SerializeField]
        TMP_Text _newElementText = null;
        /// <summary>
        /// Badge count of targets added while the panel was collapsed.
        /// </summary>
        int _newElements;

        bool _expanded = false;

        int _tpCount = 0;
        public List<PlayerTeleportBlock> teleportBlocks;

        protected override void Awake()
        {
            base.Awake();
            _navigationPanel.SetActive(false);
            _newElements = 0;
            _tpCount = 0;
            teleportBlocks = new List<PlayerTeleportBlock>();
            RefreshNotifications();
        }

        private void Start()
        {
            _displayButton.AddListener(HandleOnDisplay);
        }

        void HandleOnDisplay()
        {
            _expanded = !_expanded;
            if (_expanded)
            {
                OnShow();
                // Raises the panel as more targets exist. With 3 targets, (7 - 3) * 30 = 120 gives
                // y = -120; 7 or more targets give 0. Collapsed, the panel sits at -240.
                var newy = Mathf.Max(7 - _tpCount, 0) * 30;
                Tweener.Begin(_navigationPanel, 0.25f).PositionY(0 - newy).Smooth(2f);
            }
            else
            {
                Tweener.Begin(_navigationPanel, 0.25f).PositionY(-240f).Smooth(2f);
            }
        }

        void OnShow()
        {
            _newElements = 0;
            RefreshNotifications();
        }

        void RefreshNotifications()
        {
            if (_newElements > 0)
            {
                _newElementActive.SetActive(true);
                _newElementText.text = _newElements.ToString();
            }
            else
            {

                _newElementActive.SetActive(false);
            }
        }

        /// <summary>
        /// Creates an item under the layout and registers the block. It only repositions the panel
        /// when expanded; otherwise it bumps the badge.
        /// </summary>
        public void AddTPTarget(string name, PlayerTeleportBlock returnPoint)
        {
            _navigationPanel.SetActive(true);
            UITeleportItem item = Prefabs.Instantiate<UITeleportItem>();
            item.Init(name, returnPoint);
            item.transform.SetParent(_layout, false);
            teleportBlocks.Add(returnPoint);

            _tpCount++;
            if (_expanded)
            {
                var newy = Mathf.Max(7 - _tpCount, 0) * 30;
                Tweener.Begin(_navigationPanel, 0.25f).PositionY(0 - newy);
            }
            else
            {
                _newElements++;
            }
            RefreshNotifications();
        }

        public void Select(UITeleportItem element)
        {
            if (element != null)
            {
                // Uses the static Selected, which UITeleportItem.Select sets before calling this
                // method.
                PlayerTeleportBlock block = UITeleportItem.Selected.Block;
                if (block != null)
                {
                    ScenarioMain.Instance.CheckReturnPoint(block.Model.RegisterReturnPoint);
                    block.TriggerOutput(0);
                }
                UITeleportItem.Selected.Deselect();
                // Toggles the panel, which collapses it when it was open.
                HandleOnDisplay();
            }
        }

        /// <summary>
        /// Destroys all item objects and empties the list and badge, and hides the panel.
        /// </summary>
        public void ClearTargets()
        {
            _navigationPanel.SetActive(false);
            foreach (Transform child in _layout)
            {
                Destroy(child.gameObject);
            }

            _newElements = 0;
            teleportBlocks.Clear();
            RefreshNotifications();
        }
    }
}
