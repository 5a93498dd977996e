/*
 * Base for lists of project cards. Subclasses choose which projects to show, and
 * DisplayProjectsList renders them into a pool of reusable UIProjectInfoController elements under
 * the container. The search text is normalized once, with diacritics removed and in lower case,
 * and CanBeAdd compares it against project names normalized the same way. After rendering,
 * SetSpecificData lets the subclass apply its own data to the pooled cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.Localization;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.Menu;
using UnityEngine;

namespace SYDENOR.VTS.PLM.PageHome
{
    public abstract class UIProjectListController : MonoBehaviour
    {
        #region Fields

        protected List<UIProjectInfoController> _listUIpic;

        [SerializeField]
        private Transform _projectsContainer = null;

        // search
        private bool _searchIsActive = false;
        /// <summary>
        /// Normalized search text; null means no search has been made.
        /// </summary>
        protected string _textToResearch = null;

        #endregion Fields

        #region Abstract methods

        protected abstract List<ProjectInfoController> GetProjectInfoControllersToDisplay();
        public abstract void DeleteProject(UIProjectInfoController projectInfoController);
        public abstract void SetSpecificData();

        #endregion Abstract methods

        #region ProjectsDisplay

        public bool IsEmpty
        {
            get
            {
                return _listUIpic.Count == 0;
            }
        }

        public void ResearchMatchProject(string textToSearch)
        {
            _textToResearch = StringUtils.RemoveDiacritics(textToSearch).ToLower();
            DisplayProjectsList();
        }
        public void DisplayProjectsList()
        {
            List<ProjectInfoController> listToDisplay = GetProjectInfoControllersToDisplay();

            // An empty result hides this whole list object, but the pool below is still updated.
            if (listToDisplay.Count == 0)
            {
                gameObject.SetActive(false);
            }
            if (_listUIpic == null)
            {
                _listUIpic = new List<UIProjectInfoController>();
            }

            // The pool only grows: missing cards are created from the list element prefab and
            // initialized. When there are more cards than projects, all cards are hidden and the
            // loop below shows the first ones again. With 5 cards and 3 projects, cards 0 to 2
            // stay visible and cards 3 and 4 are hidden.
            if (_listUIpic.Count < listToDisplay.Count)
            {
                int count = listToDisplay.Count - _listUIpic.Count;
                for (int i = 0; i < count; i++)
                {
                    var uiPIC = Prefabs.Instantiate<UIProjectInfoController>("UIProjectInfoListElement");
                    uiPIC.Init();
                    _projectsContainer.AddChildNormalized(uiPIC);
                    _listUIpic.Add(uiPIC);
                }
            }
            else if (_listUIpic.Count > listToDisplay.Count)
            {
                foreach (var uiProjectInfoController in _listUIpic)
                {
                    uiProjectInfoController.gameObject.SetActive(false);
                }
            }
            for (int i = 0; i < listToDisplay.Count; i++)
            {
                var projectInfoControler = listToDisplay[i];
                var uiPIC = _listUIpic[i];
                uiPIC.gameObject.SetActive(true);
                // Each card's own IDSession is passed, which SetTarget ignores when it is 0, so a
                // new card keeps session 0 until SetSpecificData sets it.
                uiPIC.SetTarget(projectInfoControler, uiPIC.IDSession, () =>
                {
                    ShowDetails(projectInfoControler, listToDisplay);
                });
            }
            SetSpecificData();
        }

        protected virtual bool CanBeAdd(ProjectInfoController projectInfoControler)
        {
            bool result = true;
            if (!string.IsNullOrEmpty(_textToResearch))
            {
                // Matching is a substring test on the name after the same diacritic removal and
                // lowering as the search text; a null or empty search accepts every project.
                result = StringUtils.RemoveDiacritics(projectInfoControler.Name).ToLower().Contains(_textToResearch);
            }
            return result;
        }

        #endregion ProjectsDisplay

        #region Navigation

        private void ShowDetails(ProjectInfoController _projectInfoController, List<ProjectInfoController> _projectInfoControllers)
        {
            UIProjectInfoDetail.Open(_projectInfoController, _projectInfoControllers);
        }

        #endregion Navigation
    }
}
