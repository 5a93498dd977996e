/*
 * Fills a list with one badge panel per experience and picks the badge source by run mode. The
 * editor shows the badges won in this game, and the multi-project player shows the selected
 * experience or all eligible ones. Otherwise the active badges come from SCORM suspend data or the
 * current project's persistent data. Each panel is a UIExperienceBadges created from prefabs under
 * _experienceList and given badge definitions, a session label, a project name and the set of
 * active badge IDs.
 */
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using SYDENOR.VTS.PL.SP.Scorm;
using SYDENOR.VTS.PLM;
using SYDENOR.VTS.PLM.PageHome;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    public class UIPlayerBadges : MonoBehaviour
    {
        [SerializeField]
        private Transform _experienceList;

        public void InitForEditor()
        {
            InitForCurrentProject(PlayerBadgeBlock.AlreadyWonInThisGame, Loc.Get("Badges_FakeSessionName"));
        }

        /// <summary>
        /// Turns the active badge list into a set of IDs for the current project, with no session
        /// label. It serves SCORM data as well as standalone data.
        /// </summary>
        public void InitForWebGL(ListData activeBadges)
        {
            HashSet<string> activeBadgeIds = new HashSet<string>();
            foreach (StringData activeBadge in activeBadges)
            {
                activeBadgeIds.Add(activeBadge.Value);
            }

            InitForCurrentProject(activeBadgeIds);
        }

        /// <summary>
        /// A non-empty session name is wrapped in angle brackets and passed through ToItalic, for
        /// example "&lt;Demo&gt;".
        /// </summary>
        private void InitForCurrentProject(HashSet<string> ActiveBadges, string sessionName = null)
        {
            Project project = VTSEngine.Instance.Project;
            if (!string.IsNullOrEmpty(sessionName))
            {
                sessionName = ("<" + sessionName + ">").ToItalic();
            }

            CreateExperienceBadges().Init(project.Badges, sessionName, project.Name.Value, ActiveBadges, project.ContextID.Value, null);
        }

        /// <summary>
        /// A selected experience locked to a known perform session is shown unless that session is
        /// local, and an unlocked one is labelled as local files. In every other case, including no
        /// selection or an unknown session, each session's non-web, unlocked projects with at least
        /// one badge are listed. In the editor the session table is empty, so that last step adds
        /// nothing.
        /// </summary>
        private void InitForOneExperience(ProjectInfoController experience)
        {
            Dictionary<int, SessionController> sessionControllers = (VTSInfos.Editor ? new Dictionary<int, SessionController>() : PlayerProjectManager.Instance.SessionControllerList);
            if (experience != null && experience.PerformLocked && sessionControllers.TryGetValue(experience.PerformProject.SessionId.Value, out var experienceSession))
            {
                if (!experienceSession.IsLocalSession)
                {
                    AddExperienceBadges(experience, experienceSession.Name);
                }

                return;
            }

            if (experience != null && !experience.PerformLocked)
            {
                AddExperienceBadges(experience, Loc.Get("LocalFiles"));
                return;
            }

            foreach (SessionController session in sessionControllers.Values)
            {
                foreach (ProjectInfoController projectInfoController in session.ProjectInfoControllerList)
                {
                    if (!projectInfoController.IsWebData && !projectInfoController.PerformLocked && projectInfoController.ProjectInfo.BadgesData.Count > 0)
                    {
                        AddExperienceBadges(projectInfoController, session.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Builds Badge objects from the project's stored badge data and marks active those whose
        /// IDs appear in its persistent data. The controller itself is passed to the panel.
        /// </summary>
        private void AddExperienceBadges(ProjectInfoController pic, string sessionName)
        {
            HashSet<string> activeBadgeIds = new HashSet<string>();
            foreach (StringData activeBadge in pic.PersistentData.ActiveBadges)
            {
                activeBadgeIds.Add(activeBadge.Value);
            }

            List<Badge> badges = new List<Badge>();
            foreach (DictionaryData badgesDatum in pic.ProjectInfo.BadgesData)
            {
                badges.Add(DataObject.Create<Badge>(badgesDatum));
            }

            CreateExperienceBadges().Init(badges, sessionName, pic.Name, activeBadgeIds, pic.ProjectInfo.ContextID.Value, pic);
        }

        private UIExperienceBadges CreateExperienceBadges()
        {
            UIExperienceBadges experienceBadges = Prefabs.Instantiate<UIExperienceBadges>();
            _experienceList.AddChildNormalized(experienceBadges);
            return experienceBadges;
        }

        /// <summary>
        /// Logs the badge view, then adds panels to _experienceList for the current run mode.
        /// </summary>
        public void Init()
        {
            AppStats.Log("ShowBadges");

            if (VTSInfos.Editor)
            {
                InitForEditor();
            }
            else if (VTSInfos.PlayerMulti)
            {
                InitForOneExperience(VTSPlayerMulti.Instance.Selected);
            }
            else if (ScormWrapper.Exists && ScormWrapper.Instance.IsInit)
            {
                InitForWebGL(ScormWrapper.Instance.SuspendData.ActiveBadges);
            }
            else
            {
                InitForWebGL(VTSPlayer.Instance.GetCurrentProjectPersistantData().ActiveBadges);
            }
        }


        /// <summary>
        /// Pauses or resumes only while a scenario exists and its project makes menus pause the
        /// game.
        /// </summary>
        private void ChangePauseIfNeeded(bool pause)
        {
            if (ScenarioMain.Exists)
            {
                ScenarioMain instance = ScenarioMain.Instance;
                if (instance.Project.MenuPausesGame.Value)
                {
                    instance.PauseGame(pause);
                }
            }
        }
    }
}
