/*
 * Popup that renders the scenario's shared conversation history incrementally. OnInit takes the
 * history list by reference, and each Update appends rows only for replies added since the last
 * frame, inserting a separator whenever the scene changes. After appending, the scroll view is
 * rebuilt and stays pinned to the bottom if it was already there. Opening and closing each post a
 * game event to the scenario.
 */
using SYDENOR.VTS.PL.Menu;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP
{
    public class UIConversationHistory : UIPopup
    {
        [SerializeField] private GameObject _emptyDisplay;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private Transform _listContainer;

        /// <summary>
        /// This is the scenario's own list instance, so replies added later show up on the next
        /// Update.
        /// </summary>
        private List<ConversationReply> _history;

        /// <summary>
        /// Number of replies already turned into rows; the next reply to render sits at this
        /// position.
        /// </summary>
        private int _index;
        private Scene _lastScene;

        protected override void OnInit()
        {
            _history = ScenarioMain.Instance.ConversationHistory;

            _emptyDisplay.SetActive(_history.Count == 0);

            ScenarioMain.Instance.AddGameEvent(new GameEvent("convOpen"));
        }

        protected override void OnClose()
        {
            ScenarioMain.Instance.AddGameEvent(new GameEvent("convClose"));
        }

        void Update()
        {
            if (_index < _history.Count)
            {
                // The first render seeds _lastScene with the first reply's scene, so no separator
                // comes before the first row.
                if (_index == 0)
                {
                    _emptyDisplay.SetActive(false);
                    _lastScene = _history[0].scene;
                }

                // Captured before rows are added; a value of 0 means the view was at the bottom.
                float verticalPos = _scrollRect.verticalNormalizedPosition;

                while (_index < _history.Count)
                {
                    var reply = _history[_index];
                    if (_lastScene != reply.scene)
                    {
                        _lastScene = reply.scene;
                        GameObject sep = Prefabs.Instantiate("UIConversationHistorySeparator");
                        _listContainer.transform.AddChildNormalized(sep);
                    }

                    // A speaker ID of "_Player_" picks the player prefab; any other ID uses the
                    // avatar prefab.
                    UIConversationHistoryItem entry = Prefabs.Instantiate<UIConversationHistoryItem>(reply.speakerID == "_Player_" ? "UIConversationHistoryItemPlayer" : "UIConversationHistoryItemAvatar");
                    _listContainer.transform.AddChildNormalized(entry);
                    entry.Init(_history[_index]);

                    _index++;
                }

                // to prevent vertical pos bugs
                Canvas.ForceUpdateCanvases();
                _scrollRect.ForceRebuildLayout();

                // Restoring the bottom position after the layout rebuild keeps new rows in view
                // when the user was already at the end.
                if (verticalPos == 0)
                {
                    _scrollRect.verticalNormalizedPosition = 0;
                }
            }
        }
    }
}
