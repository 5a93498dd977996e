/*
 * Keeps a per-player list of project entries, each holding five strings. Create wraps the stored
 * ProjectsData list in a fresh observable list through BindUtils.Bind. GetProjectInfo searches
 * that list.
 */
namespace SYDENOR.VTS.PL
{
    public class PlayerData : DataObject
    {
        public ObservableList<ProjectInfo > ProjectsData { get; set; }

        protected override void Create(bool isNew)
        {
            base.Create(isNew);

            ProjectsData = new ObservableList<ProjectInfo>();
            var dataListProjects = Data.GetOrCreateList("ProjectsData");
            BindUtils.Bind(dataListProjects, ProjectsData);
        }

        public ProjectInfo GetProjectInfo(string projecID)
        {
            // Matches IdProject with string ==, which is an exact, case-sensitive comparison.
            return ProjectsData.Find(p => p.IdProject.Value == projecID);
        }

        public class ProjectInfo : DataObject
        {
            public StringData IdProject { get; set; }
            public StringData EndPoint { get; set; }
            public StringData Login { get; set; }
            public StringData Pwd { get; set; }
            public StringData AgentEmail { get; set; }

            /// <summary>
            /// Every field starts as an empty string for a new entry.
            /// </summary>
            protected override void Create(bool isNew)
            {
                base.Create(isNew);
                IdProject = Data.GetOrCreate("IdProject", string.Empty);
                EndPoint = Data.GetOrCreate("EndPoint", string.Empty);
                Login = Data.GetOrCreate("Login", string.Empty);
                Pwd = Data.GetOrCreate("Pwd", string.Empty);
                AgentEmail = Data.GetOrCreate("AgentEmail", string.Empty);
            }
        }
    }
}
