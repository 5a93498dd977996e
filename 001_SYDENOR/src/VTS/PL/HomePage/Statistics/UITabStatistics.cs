/*
 * Builds the statistics tab: Init makes one toggle per scenario across all scenario groups, wires
 * or hides the navigation buttons, then opens either the last game's stats or the stats over all
 * saved games. Choosing a scenario rebuilds the game list from that scenario's saved games, and
 * choosing a game shows that session alone. Every display path ends in ShowStats, which keeps the
 * best saved score per skill, clamps it to the scenario's rule range and sums the results into a
 * global score. The shared _eventsLocked flag lets SelectScenario and SelectGame switch toggles on
 * without the toggle callbacks redrawing the stats.
 */
using SYDENOR.Localization;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.HomePage.Statistics
{
    public class UITabStatistics : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _content = null;

        // project score
        [SerializeField]
        private Button _projectStatsButton = null;

        // scenario selection
        [SerializeField]
        private UIButtonScrollView _scenarioScrollView = null;
        [SerializeField]
        private ToggleGroup _scenariosToggleGroup = null;
        [SerializeField]
        private List<UIStatRecapScenario> _scenarioToggles = default;

        // game selection
        [SerializeField]
        private GameObject _gamesContainer = null;
        [SerializeField]
        private UIButtonScrollView _gameScrollView = null;
        [SerializeField]
        private ToggleGroup _gamesToggleGroup = null;
        [SerializeField]
        private List<UIStatRecapGame> _gameToggles = default;

        // stats display
        [SerializeField]
        private GameObject _noStatsDisplay = null;
        [SerializeField]
        private GameObject _statsContainer = null;
        [SerializeField]
        private UILocalizer _globalScoreTitle = null;
        [SerializeField]
        private TMP_Text _globalScoreLabel = null;
        [SerializeField]
        private RectTransform _skillScoreList = null;

        // back to menu
        [SerializeField]
        private Button _backToMenuButton = null;
        [SerializeField]
        private Button _closeButton = null;
        [SerializeField]
        private Button _fullscreenBackToMenuButton = null;
        [SerializeField]
        private Button _clearSaveGamesButton = null;

        [SerializeField]
        private GameObject _backgroundShadow = null;

        /// <summary>
        /// Set in Init; every display method reads them, so Init must run first.
        /// </summary>
        private Project _project;
        private VTSPlayer _vtsPlayer;

        /// <summary>
        /// True only inside SelectScenario or SelectGame when showStats is false; the toggle
        /// callbacks check it and skip ShowStats.
        /// </summary>
        private bool _eventsLocked;

        #region INIT

        /// <summary>
        /// onSwitchTab receives this tab's transform when a close or back button is pressed.
        /// </summary>
        public void Init(Action<Transform> onSwitchTab)
        {
            _project = VTSEngine.Instance.Project;
            _vtsPlayer = VTSPlayer.Instance;

            // background is only shown in game player
            _backgroundShadow.SetActive(!_vtsPlayer.LaunchInfo.Preview || _vtsPlayer.IsComputerPreview);

            // Re-fits the content whenever the zoom option changes.
            this.SetActionOnChange(PersistentSingleton<VTSPlayer>.Instance.UserOptions.Zoom, OnResolutionChanged);

            _projectStatsButton.AddListener(ShowProjectStats);

            // Running index over all groups, so scenarios are numbered 0 to N-1 without restarting
            // per group.
            int k = 0;
            foreach (ScenarioGroup group in _project.ScenarioGroups)
            {
                foreach (Scenario scenario in group.Scenarios)
                {
                    // Local copy captured by the callback, which calls ShowScenarioStats for this
                    // entry.
                    var tmpScenario = scenario;

                    // instanciate scenario choice element
                    UIStatRecapScenario choice = Prefabs.Instantiate<UIStatRecapScenario>();
                    choice.Init(
                        tmpScenario,
                        k,
                        _scenariosToggleGroup,
                        () => ShowScenarioStats(tmpScenario)
                    );

                    // add to scroll view
                    _scenarioScrollView.AddChild(choice.gameObject);
                    _scenarioToggles.Add(choice);

                    k++;
                }

            }

            _scenarioScrollView.ScrollRect.horizontalNormalizedPosition = 0;

            // When scenario choice is allowed, the three buttons all return through onSwitchTab;
            // otherwise they are hidden and the tab cannot be left from here.
            if (UIProjectHomePage.Instance.AllowScenarioChoice())
            {
                _closeButton.AddListener(() => onSwitchTab(transform));
                _backToMenuButton.AddListener(() => onSwitchTab(transform));
                _fullscreenBackToMenuButton.AddListener(() => onSwitchTab(transform));
            }
            else
            {
                _closeButton.gameObject.SetActive(false);
                _backToMenuButton.gameObject.SetActive(false);
                _fullscreenBackToMenuButton.gameObject.SetActive(false);
            }

            // In a preview on a device other than a computer, the close button is hidden even when
            // scenario choice is allowed.
            if (_vtsPlayer.LaunchInfo.Preview && _vtsPlayer.LaunchInfo.Device != EDevice.Computer)
            {
                _closeButton.gameObject.SetActive(false);
            }

            _scenarioScrollView.ScrollRect.horizontalNormalizedPosition = 0;
            _gameScrollView.ScrollRect.horizontalNormalizedPosition = 0;

            // The last game is shown only when saved games exist, the last one was saved and the
            // player comes back from ScenarioScene; otherwise the project stats open, with the
            // home page's selected scenario preselected if there is one.
            if ((_vtsPlayer.SavedGames.Count > 0) && _vtsPlayer.LastGameSaved && PersistentSingleton<TransitionManager>.Instance.PreviousScene == "ScenarioScene")
            {
                ShowLastGameStats();
            }
            else
            {
                ShowProjectStats();
                if (UIProjectHomePage.Instance.SelectedScenario != null)
                {
                    SelectScenario(UIProjectHomePage.Instance.SelectedScenario);
                }
            }

            _clearSaveGamesButton.AddListener(ShowConfirmationToClearSavedGames);
            // The reset button is shown only in preview mode.
            _clearSaveGamesButton.gameObject.SetActive(_vtsPlayer.LaunchInfo.Preview);
        }

        private void ShowConfirmationToClearSavedGames()
        {
            UIDialog.ShowConfirmation("StatsAskReset", ClearSavedGames);
        }

        private void ClearSavedGames()
        {
            _vtsPlayer.ClearSavedGames();
            // The game list is hidden, but the stats on screen are not redrawn here.
            _gamesContainer.SetActive(false);
        }

        #endregion INIT

        //=========================================================================================

        #region DISPLAY

        private void OnResolutionChanged()
        {
            // On a computer with zoom at 0 or below the layout is left as it is.
            if((_vtsPlayer.GetDevice() != EDevice.Computer) || PersistentSingleton<VTSPlayer>.Instance.UserOptions.Zoom.Value > 0)
                _content.FitParentRect();
        }

        private void ShowProjectStats()
        {
            // A ToggleGroup normally keeps one toggle on; switch-off is allowed just long enough
            // to turn every scenario toggle off, then forbidden again.
            _scenariosToggleGroup.allowSwitchOff = true;
            foreach (UIStatRecapScenario toggle in _scenarioScrollView.GetComponentsInChildren<UIStatRecapScenario>())
            {
                toggle.GetComponent<Toggle>().isOn = false;
            }
            _scenariosToggleGroup.allowSwitchOff = false;

            _gamesContainer.SetActive(false);

            // Project stats take all saved games, so the best score of each skill can come from
            // any scenario.
            if (_vtsPlayer.SavedGames != null)
            {
                ShowStats(_vtsPlayer.SavedGames, "StatsBestScore_Project");
            }
        }

        public void SelectScenario(Scenario scenario, bool showStats = true)
        {
            _eventsLocked = !showStats;
            // Matches by the Scenario reference; if no toggle holds it, nothing happens and no
            // stats change.
            var toggle = _scenarioToggles.Find(T => T.Item == scenario);
            if (toggle)
            {
                // Setting isOn fires the toggle's callback; if it is already on, setting it
                // changes nothing, so the stats are shown directly instead.
                if (!toggle.isOn)
                {
                    toggle.isOn = true;
                }
                else
                {
                    ShowScenarioStats(scenario);
                }
            }
            // Reset right away so later user clicks draw stats again.
            _eventsLocked = false;
        }

        private void ShowScenarioStats(Scenario scenario)
        {
            if(scenario == null)
            {
                return;
            }

            // Games are matched by scenario ID value and keep their saved order.
            List<GameData> matchingGames = _vtsPlayer.SavedGames.FindAll(x => x.ScenarioID.Value == scenario.ID.Value);
            FillGamesList(matchingGames);

            // When locked, the game list is still rebuilt but the stat panel keeps its content.
            if (!_eventsLocked)
            {
                ShowStats(matchingGames, "StatsBestScore_Scenario");
            }
        }

        /// <summary>
        /// Rebuilds the game list from scratch, numbering entries from 1 in list order; the
        /// container is hidden when the list is empty.
        /// </summary>
        private void FillGamesList(List<GameData> games)
        {
            //clear list
            _gameScrollView.Content.DestroyAllChildren(false);
            _gameToggles.Clear();

            // Left switchable so no game is forced on; SelectGame sets it back to false.
            _gamesToggleGroup.allowSwitchOff = true;
            for (int i = 0; i < games.Count; i++)
            {
                var game = games[i];

                UIStatRecapGame gameDisplay = Prefabs.Instantiate<UIStatRecapGame>();
                gameDisplay.Init(
                    i + 1,
                    game,
                    _gamesToggleGroup,
                        () => ShowSingleGameStats(game)
                    );

                _gameScrollView.AddChild(gameDisplay.gameObject);
                _gameToggles.Add(gameDisplay);
            }

            _gameScrollView.ScrollRect.horizontalNormalizedPosition = 0;

            _gamesContainer.SetActive(games.Count > 0);
        }

        /// <summary>
        /// Same toggle pattern as SelectScenario, for a game entry; it must run after FillGamesList
        /// has created the entries.
        /// </summary>
        private void SelectGame(GameData game, bool showStats = true)
        {
            _eventsLocked = !showStats;
            var toggle = _gameToggles.Find(T => T.Item == game);
            if (toggle)
            {
                if (!toggle.isOn)
                {
                    toggle.isOn = true;
                }
                else
                {
                    ShowSingleGameStats(game);
                }
            }
            _eventsLocked = false;

            _gamesToggleGroup.allowSwitchOff = false;
        }

        private void ShowSingleGameStats(GameData game)
        {
            // Checked when the toggle callback fires, so a locked selection does not redraw.
            if (!_eventsLocked)
            {
                ShowStats(new List<GameData>() { game }, "StatsBestScore_Session");
            }
        }

        /// <summary>
        /// The order matters: SelectScenario, locked, fills the game list for the scenario, then
        /// SelectGame finds the last game's toggle there and shows its session stats.
        /// </summary>
        private void ShowLastGameStats()
        {
            GameData game = _vtsPlayer.SavedGames.GetLast();
            Scenario scenario = _project.GetScenario(game.ScenarioID.Value);
            UIProjectHomePage.Instance.SelectedScenario = scenario;
            SelectScenario(scenario, false);
            SelectGame(game, true);
        }

        /// <summary>
        /// The first pass keeps, for each skill the project knows, the game with the highest raw
        /// score; a tie keeps the earlier game because the comparison is strict. Example: games A
        /// (skill X = 5), B (X = 8), C (X = 8) keep B for X. Scores whose key matches no project
        /// skill are ignored.
        /// </summary>
        private void ShowStats(List<GameData> gameDatas, string globalScoreLabelKey)
        {
            _skillScoreList.DestroyAllChildren(false);

            Dictionary<Skill, GameData> skilldict = new Dictionary<Skill, GameData>() { };
            foreach (var data in gameDatas)
            {
                foreach (var kvp in data.ScoredSkills)
                {
                    var skill = _project.GetSkill(kvp.Key);
                    if (skill != null)
                    {
                        int scoredSkill = (kvp.Value as IntData).Value;
                        if (!skilldict.ContainsKey(skill) || (skilldict[skill].ScoredSkills.GetInt(kvp.Key)) < scoredSkill)
                        {
                            skilldict[skill] = data;
                        }
                    }
                }
            }

            int displayCount = 0;
            int totalScore = 0;
            bool show = false;
            // The second pass follows the project's skill order, so rows keep that order whatever
            // order the games came in.
            foreach (Skill skill in _project.Skills)
            {
                if (skilldict.TryGetValue(skill, out GameData data))
                {

                    Scenario scenario = _project.GetScenario(data.ScenarioID.Value);
                    // A skill whose best game belongs to a scenario no longer in the project is
                    // skipped entirely.
                    if (scenario == null) continue;
                    var scenarioSkill = scenario.SkillEvals.Find(x => x.SkillID.Value == skill.ID.Value);
                    // Only skills the best game's scenario marks as used are shown and counted.
                    if (scenarioSkill != null && scenarioSkill.Used.Value)
                    {
                        int score = data.ScoredSkills.GetInt(skill.ID.Value);
                        show = true;

                        int min = 0;
                        int max = 0;
                        SkillEvaluationRule eval = null;

                        // The score is clamped between the first rule's Min and the last rule's
                        // Max, and eval is the first rule whose range holds it. Example: rules
                        // 0-10 and 11-20 with a score of 25 give 20 and the second rule. With no
                        // rules, min and max stay 0, the score is not clamped and eval is null.
                        if (scenarioSkill.Rules.Count > 0)
                        {
                            min = scenarioSkill.Rules[0].Min.Value;
                            max = scenarioSkill.Rules.GetLast().Max.Value;
                            score = Mathf.Clamp(
                                score,
                                min,
                                max
                                );
                            eval = scenarioSkill.Rules.Find(r => score >= r.Min.Value && score <= r.Max.Value);
                        }

                        // add score based on skill or display
                        totalScore += score;

                        var scoreDisplay = Prefabs.Instantiate<UISkillScoreRecap>();
                        _skillScoreList.AddChildNormalized(scoreDisplay, true);
                        scoreDisplay.Init(skill, scenarioSkill.Rules.Count > 0, min, max, score, displayCount, eval);
                        displayCount++;
                    }
                }
            }

            // show is true once at least one skill row was added; otherwise the no-stats view
            // replaces the stats container.
            if (show)
            {
                _noStatsDisplay.SetActive(false);
                _statsContainer.SetActive(true);

                _globalScoreTitle.Set(globalScoreLabelKey, "APP");
                _globalScoreLabel.text = totalScore.ToString();
            }
            else
            {
                _noStatsDisplay.SetActive(true);
                _statsContainer.SetActive(false);
            }
        }

        #endregion DISPLAY
    }
}
