/*
 * Shows a single project in a detail popup with navigation over a list of projects, and leaves all
 * display to an embedded UIProjectInfoController. Open keeps at most one detail popup through a
 * static reference. Init and SetItem re-target the embedded controller whenever the shown item
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIProjectInfoDetail : UIItemDetails<ProjectInfoController>
    {
        #region Fields

        [SerializeField]
        private UIProjectInfoController _uiProjectInfoController = null;
        [SerializeField]
        private AspectRatioFitter _ratioFitter = null;
        #endregion Fields

        public static UIProjectInfoDetail _instance;
        public static void Open(ProjectInfoController item, IList<ProjectInfoController> itemsList)
        {
            if (_instance != null)
            {
                // Opening the item already shown does nothing, while any other item closes the
                // previous popup first.
                if (_instance.Item == item)
                    return;
                _instance.Close();
            }
            _instance = Prefabs.Instantiate<UIProjectInfoDetail>();
            _instance.Init(item, itemsList);
        }
        #region Initializer

        /// <summary>
        /// Initializes the page
        /// </summary>
        public override void Init(ProjectInfoController item, IList<ProjectInfoController> itemsList)
        {
            // The inner controller is initialized before SetTarget, because SetTarget's preview
            // handling needs the default image provider that Init fetches.
            _uiProjectInfoController.Init();
            // When the main camera's aspect is below 1.6777778, as on a 4:3 screen at 1.33, the
            // fitter is fixed at 4:3.
            if (_ratioFitter != null && Camera.main.aspect < 1.6777778f)
            {
                _ratioFitter.aspectRatio = (4f / 3f);
            }
            // Session 0 leaves the controller's IDSession unchanged, and Parent lets a project
            // deletion close this popup.
            _uiProjectInfoController.SetTarget(item, 0);
            _uiProjectInfoController.Parent = this;
            base.Init(item, itemsList);
        }

        /// <summary>
        /// Set the info to display
        /// </summary>
        public override void SetItem(int index)
        {
            base.SetItem(index);
            _uiProjectInfoController.SetTarget(Item, 0);
            _uiProjectInfoController.Parent = this;
        }

        #endregion Initializer
    }
}
