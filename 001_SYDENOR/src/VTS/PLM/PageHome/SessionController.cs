/*
 * Groups project info controllers under one session, together with its ID, name, availability type
 * and start and end dates. Projects are added and removed through the two methods. Both counts are
 * computed from the list on every read, so they always match its current contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.Localization;
using UnityEngine;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class SessionController
    {
        #region Accessors

        public List<ProjectInfoController> ProjectInfoControllerList { get; private set; }
        public int ID { get; private set; }
        public string Name { get; set; }
        public string Description { get; private set; }
        public string AvailabilityType { get; private set; }

        public int NumberExperiences
        {
            get
            {
                return ProjectInfoControllerList.Count;
            }
        }

        public int NumberFavorites
        {
            get
            {
                // Counts the entries whose Favorite value is true, and each read scans the whole
                // list.
                return ProjectInfoControllerList.FindAll((pic) => pic.Favorite.Value).Count;
            }
        }

        public DateTime SessionStartDate { get; private set; }
        public DateTime SessionEndDate { get; private set; }

        public bool IsTitleLocalized { get; set; }

        #endregion Accessors

        /// <summary>
        /// A session named exactly "LocalFiles" is local, and the constructor then marks its title
        /// as localized, so UISessionController uses the name as a localization key.
        /// </summary>
        public bool IsLocalSession => Name == "LocalFiles";

        public SessionController(int id, string name, DateTime sessionStartDate, DateTime sessionEndDate, string sessionAvailabilityType)
        {
            ID = id;
            Name = name;
            AvailabilityType = sessionAvailabilityType;
            ProjectInfoControllerList = new List<ProjectInfoController>();
            SessionStartDate = sessionStartDate;
            SessionEndDate = sessionEndDate;
            IsTitleLocalized = IsLocalSession;
        }

        public void AddProjectInfoController(ProjectInfoController projectInfoController)
        {
            ProjectInfoControllerList.Add(projectInfoController);
        }

        public void RemoveProjectInfoController(ProjectInfoController projectInfoController)
        {
            // Removing a project that is not in the list does nothing.
            if (ProjectInfoControllerList.Contains(projectInfoController))
            {
                ProjectInfoControllerList.Remove(projectInfoController);
            }
        }
    }
}
