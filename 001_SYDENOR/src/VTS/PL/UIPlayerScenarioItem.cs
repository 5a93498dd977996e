/*
 * Builds one entry of the scenario list on the project menu. Init stores the scenario and
 * collapses an expandable area under the name. It also wires the toggle, play and stats buttons,
 * and evaluates the scenario's access condition to decide whether the entry is locked. Selecting
 * the toggle calls back the owner and, when the entry is unlocked, animates the area open and
 * fades in the action panel. Play hands the scenario to the home page, which may offer a saved
 * game.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.HomePage.Statistics;
using SYDENOR.VTS.PL.SP.Scorm;
using SYDENOR.VTS.Medias;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL
{
    public class UIPlayerScenarioItem : UINamedItem<Scenario>
    {
        [SerializeField]
        private Toggle _toggle;
        [SerializeField]
        private GameObject _notLockedIcon;
        [SerializeField]
        private GameObject _lockedIcon;
        [SerializeField]
        private LayoutElement _dynamicSpace;
        [SerializeField]
        private CanvasGroup _actionsPanel;
        [SerializeField]
        private Button _playButton;

        [SerializeField]
        private Button _statsButton;

        const float ANIM_DURATION = 0.35f;

        float _dynamicSpaceHeight;
        bool _locked;
        Action<UIPlayerScenarioItem> _onSelection;
        VTSPlayer _vtsPlayer;
        Scenario _scenario;

        public void Init(Scenario scenario, int index, string name, ToggleGroup toggleGroup, Action<UIPlayerScenarioItem> onSelection, Action onStatsClicked)
        {
            _scenario = scenario;
            base.Init(_scenario, index);
            _vtsPlayer = VTSPlayer.Instance;
            // Without a scenario the entry shows the name passed in instead of one taken from an
            // item.
            if (_scenario == null)
                SetName(name);
            // The designed height is kept so SetSelected can grow back to it. The area starts at
            // zero height, and the actions panel starts invisible and takes no clicks.
            _dynamicSpaceHeight = _dynamicSpace.preferredHeight;
            _dynamicSpace.preferredHeight = 0;
            _actionsPanel.blocksRaycasts = false;
            _actionsPanel.alpha = 0;
            _onSelection = onSelection;
            _toggle.AddListener(SetSelected);
            _toggle.group = toggleGroup;
            _playButton.AddListener(StartScenario);
            UIPlayerScenarioChoice.OverrideScenarioStartText(_playButton);
            if (_statsButton != null)
            {
                if (_scenario != null && _scenario.Project.UseStats.Value && CanDisplayStats())
                {
                    _statsButton.AddListener(delegate { onStatsClicked(); });
                }
                else
                {
                    _statsButton.SetActive(false);
                }
            }
            // Any parse or evaluation failure locks the entry, including an unknown variable
            // thrown by EvaluateVariable. Otherwise only a result equal to the boolean false locks
            // it; true, a number or a string leaves it unlocked.
            if (HasValidAccessCondition(scenario))
            {
                var accessConditionParser = new ExpressionParser(EvaluateVariable);
                try
                {
                    var value = accessConditionParser.GetValue(_scenario.AccessCondition.Value);
                    _locked = Equals(value, false);
                }
                catch (Exception)
                {
                    _locked = true;
                }
            }
            _notLockedIcon.SetActive(!_locked);
            _lockedIcon.SetActive(_locked);
            if (_locked)
            {
                _nameField.gameObject.SetOpacity(0.7f);
                _lockedIcon.SetOpacity(0.7f);
            }
        }

        /// <summary>
        /// The access condition is ignored when there is no scenario or no condition, and also when
        /// the project has only one scenario.
        /// </summary>
        private static bool HasValidAccessCondition(Scenario scenario)
        {
            return scenario != null && scenario.AccessCondition.HasValue && !scenario.Project.HasOnlyOneScenario();
        }

        private object EvaluateVariable(string variableName)
        {
            if(!UIProjectHomePage.Instance.VariablesManager.TryGetValue(variableName, out object result))
            {
                throw new UnknownVariableException(variableName);
            }
            return result;
        }

        public void SetSelected(bool selected)
        {
            if (selected)
            {
                _toggle.isOn = true;
                _onSelection(this);
            }
            // The selected toggle stops receiving raycasts, so clicking it again cannot turn it
            // back off.
            _toggle.targetGraphic.raycastTarget = !selected;
            // Locked entries still report their selection but never expand or show their actions.
            if (_locked)
                return;
            float targetHeight;
            if (selected)
            {
                targetHeight = _dynamicSpaceHeight;
                // The panel fades in over 40% of the 0.35 s duration and starts after 60% of it,
                // that is a 0.14 s fade starting at 0.21 s. It therefore appears as the height
                // animation ends.
                Tweener.Begin(_actionsPanel.gameObject, ANIM_DURATION * 0.4f)
                    .Smooth()
                    .Visible()
                    .SetDelay(ANIM_DURATION * 0.6f);
            }
            else
            {
                targetHeight = 0;
                Tweener.Begin(_actionsPanel.gameObject, ANIM_DURATION * 0.4f)
                    .Smooth()
                    .Hidden();
            }
            _actionsPanel.blocksRaycasts = selected;
            Tweener.Begin(_dynamicSpace.gameObject, ANIM_DURATION)
                .Smooth()
                .AddInterpolator(new FloatInterpolator(_dynamicSpace.preferredHeight, targetHeight, (value) => _dynamicSpace.preferredHeight = value));
        }

        void StartScenario()
        {
            UIProjectHomePage.Instance.StartScenarioWithSavedGame(Item);
        }

        bool CanDisplayStats()
        {
            return ScormWrapper.IsInitialized() || _scenario.Project.AllowMultipleScormGame.Value;
        }
    }
}
