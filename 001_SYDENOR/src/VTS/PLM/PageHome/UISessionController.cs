/*
 * Shows one session's title, date range and project cards, building on the list base. SetElement
 * stores the session, subscribes to language changes so the title and dates are localized again,
 * and renders the cards. SetSpecificData then gives every pooled card the session ID used when a
 * project is launched. The projects shown depend on the favorites flag, the search text and
 * whether the session title itself matches the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.Localization;
using SYDENOR.VTS.PL;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UISessionController : UIProjectListController
    {
        #region Fields

        [SerializeField]
        private TMP_Text _titleText = null;
        [SerializeField]
        private TMP_Text _dateSessionText = null;
        [SerializeField]
        private GameObject _dateSessionContainer = null;

        /// <summary>
        /// When true, only favorite projects that pass the search are listed.
        /// </summary>
        public bool ShowFavoriteOnly { get; set; } = false;

        private SessionController _sessionController;

        #endregion Fields

        #region Accessors

        public void SetElement(SessionController sessionController)
        {
            LocalizationManager.Instance.ChangedLang += LanguageIsChanged;
            _sessionController = sessionController;
            SetSession(_sessionController);
            // A session ID of -1 hides the date line.
            if (_sessionController.ID == -1)
            {
                _dateSessionContainer.SetActive(false);
            }

            DisplayProjectsList();
        }

        private void LanguageIsChanged(object sender, string localType, string localKey)
        {
            SetSession(_sessionController);
        }

        #endregion Accessors

        #region ProjectsDisplay

        /// <summary>
        /// Set the session info
        /// </summary>
        /// <param name="sessionController"></param>
        private void SetSession(SessionController sessionController)
        {
            if (sessionController == null)
            {
                return;
            }

            // Localized sessions use their name as a localization key; all other sessions show the
            // name as it is.
            _titleText.text = sessionController.IsTitleLocalized ? Loc.Get(sessionController.Name) : sessionController.Name;
            _dateSessionText.text = Loc.Get("Player_SessionFrom") + " " + sessionController.SessionStartDate.ToString(Loc.Get("DateFormat"));
            // The end date is appended only when the availability type is not "2", the end is
            // still ahead, and it falls within three years from now. An end two years away is
            // shown; one five years away is not.
            if (sessionController.AvailabilityType != "2" && sessionController.SessionEndDate > DateTime.Now)
            {
                if (sessionController.SessionEndDate <= DateTime.Now.AddYears(3))
                {
                    _dateSessionText.text += " " + Loc.Get("Player_SessionTo") + " " + sessionController.SessionEndDate.ToString(Loc.Get("DateFormat"));
                }
            }
        }

        protected override List<ProjectInfoController> GetProjectInfoControllersToDisplay()
        {
            List<ProjectInfoController> listToDisplay = new List<ProjectInfoController>();
            var children = _sessionController.ProjectInfoControllerList;
            // When favorites are off and either there is no search or the session title contains
            // the search text, every project is listed unfiltered. Otherwise each project must
            // pass CanBeAdd and, with favorites on, must also be a favorite. A search that matches
            // the title therefore shows the whole session even if no project name matches.
            if (!ShowFavoriteOnly && (_textToResearch == null || StringUtils.RemoveDiacritics(_titleText.text).ToLower().Contains(_textToResearch)))
            {
                listToDisplay.AddRange(_sessionController.ProjectInfoControllerList);
            }
            else
            {
                foreach (var child in children)
                {
                    if (CanBeAdd(child))
                    {
                        if (ShowFavoriteOnly)
                        {
                            if (child.Favorite.Value)
                            {
                                listToDisplay.Add(child);
                            }
                        }
                        else
                        {
                            listToDisplay.Add(child);
                        }
                    }
                }
            }
            return listToDisplay;
        }

        /// <summary>
        /// Delete a project
        /// </summary>
        public override void DeleteProject(UIProjectInfoController projectInfoController)
        {
            // The card's project is removed from the session, and the list is rebuilt from the
            // remaining projects.
            _sessionController.RemoveProjectInfoController(projectInfoController.Target);
            DisplayProjectsList();
        }

        public void OnDestroy()
        {
            if (LocalizationManager.Instance != null)
            {
                LocalizationManager.Instance.ChangedLang -= LanguageIsChanged;
            }
        }

        #endregion ProjectsDisplay

        public override void SetSpecificData()
        {
            // Every pooled card, including hidden ones, gets this session's ID.
            foreach (UIProjectInfoController uIProjectInfoController in _listUIpic)
            {
                uIProjectInfoController.IDSession = _sessionController.ID;
            }
        }
    }
}
