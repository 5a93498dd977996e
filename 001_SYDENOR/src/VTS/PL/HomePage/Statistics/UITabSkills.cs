/*
 * Statistics tab that lists one skill panel for each used skill of a scenario. Init stores the
 * project and the player and builds a table of the best score per skill across all saved games. It
 * then shows the scenario of the last saved game, so Init must run before SelectScenario.
 * SelectScenario takes the last saved game of the chosen scenario and picks a panel type for each
 * skill. It adds each panel to the container and staggers their entry animations.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SYDENOR.VTS.PL.HomePage.Statistics
{
    public class UITabSkills : MonoBehaviour
    {
        [SerializeField]
        private GameObject _titleContainer;

        [SerializeField]
        private TMP_Text _title;

        [SerializeField]
        private RectTransform _skillsContainer;

        [SerializeField]
        private Button _backToMenu;

        private Project _project;
        private VTSPlayer _vtsPlayer;
        /// <summary>
        /// Maps a skill ID to the highest score that skill reached in any saved game.
        /// </summary>
        private Dictionary<string, int> _bestGameBySkill;

        public void Init(System.Action<Transform> onSwitchTab)
        {
            _project = VTSEngine.Instance.Project;
            _vtsPlayer = VTSPlayer.Instance;

            // The back button is visible only when the home page allows choosing a scenario.
            _backToMenu.gameObject.SetActive(UIProjectHomePage.Instance.AllowScenarioChoice());

            // Init back button
            _backToMenu.AddListener(() => onSwitchTab(transform));

            // Get the best score for each skill and each skill of each game
            _bestGameBySkill = new Dictionary<string, int>();
            foreach (var savedGame in _vtsPlayer.SavedGames)
            {
                foreach (var scoredSkillsSet in savedGame.ScoredSkills)
                {
                    // Each scored value is cast to IntData to read its score.
                    int score = (scoredSkillsSet.Value as IntData).Value;

                    // Keeps the highest score seen. A skill scored 8, then 12, then 5 ends at 12.
                    if (!_bestGameBySkill.ContainsKey(scoredSkillsSet.Key) || _bestGameBySkill[scoredSkillsSet.Key] < score)
                    {
                        _bestGameBySkill[scoredSkillsSet.Key] = savedGame.ScoredSkills.GetInt(scoredSkillsSet.Key);
                    }
                }
            }


            // Diplay last played scenario
            if (_vtsPlayer.SavedGames.Count != 0)
            {
                // Runs only when there is at least one saved game, so GetLast has an entry to
                // return.
                ShowLastGameStats();
            }
        }

        public void SelectScenario(Scenario scenario)
        {
            if (scenario == null)
                return;

            AnimationTitle();

            // Update title
            _title.text = Loc.Format("TabSkill_Title", scenario.Name.GetText(true).Value.ToBold());

            // Get the last played game
            GameData lastPlayedGame = _vtsPlayer.SavedGames.FindLast(x => x.ScenarioID.Value == scenario.ID.Value);

            // Starts at 1, so the panels appear after 0.5 s, 1.0 s, 1.5 s and so on.
            int index = 1;
            // For each skill, create a panel
            foreach (var skill in _project.Skills)
            {

                var skillRule = scenario.SkillEvals.Find(x => x.SkillID.Value == skill.ID.Value);

                // Skips skills with no evaluation entry in this scenario or whose entry is marked
                // as not used.
                if (skillRule == null || !skillRule.Used.Value)
                    continue;


                // Get raw score for this game
                int rawSkillScore = 0;
                // A skill with no recorded score in that game shows 0.
                if (lastPlayedGame.ScoredSkills.TryGetInt(skill.ID.Value, out IntData rawSkillScoreData))
                {
                    rawSkillScore = rawSkillScoreData.Value;
                }

                // Try to get best score

                if (!_bestGameBySkill.TryGetValue(skill.ID.Value, out int bestScore))
                    bestScore = rawSkillScore;

                // Create the best game panel

                UISkillPanelMono skillPanel = null;

                // With no rules, the panel is a plain text one, because the range panels need at
                // least one rule. Otherwise, the scenario's display mode chooses between stars and
                // a progress bar.
                if (skillRule.Rules.Count == 0)
                    skillPanel = UISkillPanelMono.Create(skill.Name.GetText(true).Value, rawSkillScore, bestScore);
                else if (scenario.ScoreDisplayMode.Value == ESkillDisplayMode.Star)
                    skillPanel = UISkillPanelStar.Create(skill.Name.GetText(true).Value, skillRule, rawSkillScore, bestScore);
                else
                    skillPanel = UISkillPanelProgressBar.Create(skill.Name.GetText(true).Value, skillRule, rawSkillScore, bestScore);

                _skillsContainer.AddChildNormalized(skillPanel, true);

                AnimationSkill(skillPanel, 0.5f * (index ++));
            }
        }

        private void ShowLastGameStats()
        {
            // Set default scenario
            GameData lastPlayedGame = _vtsPlayer.SavedGames.GetLast();
            var scenario = _project.GetScenario(lastPlayedGame.ScenarioID.Value);

            // The home page selection is set to the shown scenario so both agree.
            UIProjectHomePage.Instance.SelectedScenario = scenario;

            SelectScenario(scenario);
        }

        /// <summary>
        /// The title bar grows from zero width along X over 1 s after a 0.5 s delay. Only when that
        /// finishes does the title text fade in.
        /// </summary>
        private void AnimationTitle()
        {
            _titleContainer.transform.localScale = new Vector3(0, 1, 1);
            _title.GetOrAddComponent<CanvasGroup>().alpha = 0;

            Tweener.Begin(_titleContainer, 1f).ScaleX(1, false).SetDelay(0.5f).SetCallback(() =>
            {
                Tweener.Begin(_title.gameObject, 0.5f).Smooth(smoothInBack: true).Visible();
            });
        }

        private void AnimationSkill(UISkillPanelMono panel, float delay)
        {
            // Each panel starts invisible at 1.1 scale and then shrinks to 1 while fading in. The
            // callback then lets the panel reveal its own labels.
            panel.transform.localScale = Vector3.one * 1.1f;
            panel.GetOrAddComponent<CanvasGroup>().alpha = 0;

            Tweener.Begin(panel.gameObject, 0.2f).Visible().SetDelay(delay).Scale(1, true).SetCallback(() =>
            {
                panel.AnimateEnter();
            });
        }
    }
}
