/*
 * Shows the player's favorite projects. GetProjectInfoControllersToDisplay takes the manager's
 * favorites list, keeps those that CanBeAdd accepts, and counts them all in NbrFavoritesDisplay. A
 * list item change reactivates the object and restarts a one-frame delayed DisplayProjectsList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using SYDENOR.VTS.PLM.PageHome;

namespace SYDENOR.VTS.PLM
{
	public class UIFavoritesController : UIProjectListController
	{
		private PlayerProjectManager _projectManager;

		List<ProjectInfoController> _listToDisplay;
		Coroutine _displayListCoroutine;

        /// <summary>
        /// Counts every favorite looked at, including ones CanBeAdd rejects. Example: five
        /// favorites with three shown gives 5.
        /// </summary>
        public int NbrFavoritesDisplay { get; private set; }

        #region Unity events

        void Start()
		{
			_projectManager = PlayerProjectManager.Instance;
		}

		void OnItemChange(IObservableList<ProjectInfoController> sender, int index, ProjectInfoController item)
		{
			this.gameObject.SetActive(true);


			// Restarting the coroutine folds several item changes in the same frame into a single
			// redisplay.
			if (_displayListCoroutine != null)
			{
				StopCoroutine(_displayListCoroutine);
			}

			_displayListCoroutine = StartCoroutine(DisplayProject());
		}
		#endregion

		#region System methods
		protected override List<ProjectInfoController> GetProjectInfoControllersToDisplay()
		{
			// Covers calls that arrive before Start has cached the manager.
			if (_projectManager == null)
			{
				_projectManager = PlayerProjectManager.Instance;
            }

			List<ProjectInfoController> result = new List<ProjectInfoController>();

            NbrFavoritesDisplay = 0;

            foreach (ProjectInfoController projectInfoController in _projectManager.FavoritesProjectInfoControllerList)
			{
                NbrFavoritesDisplay++;

                if (CanBeAdd(projectInfoController))
				{
					result.Add(projectInfoController);
				}
			}

			return result;
		}

		public override void DeleteProject(UIProjectInfoController projectInfoController)
        {
		}

		public IEnumerator DisplayProject()
		{
			// Waits one frame before rebuilding the list.
			yield return null;
			
			DisplayProjectsList();
		}

		public override void SetSpecificData()
		{
		}

		#endregion
	}
}
