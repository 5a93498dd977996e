/*
 * Points to a piece of project data and records where it lives: the project, scenario id, location
 * kind, block path, scene and scenery. The constructors take this context either from a
 * RefsCollector's current fields, from a scenario and block, or from a scene's start block.
 * GetLabels walks from the project or scenario down through nested group blocks and joins the
 * names with colored separators. It yields a full path and a short label. AdditionalData also
 * carries a string marker that turns off the block inspector for this reference.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS
{
    public class DataRef : IDataRef
    {
        /// <summary>
        /// -1 means no scenario, and GetLabels treats any negative id as a project-level reference.
        /// </summary>
        public int ScenarioID { get; } = -1;
        public const string REF_NO_INSPECTOR = "no_inspector";
        /// <summary>
        /// Placed between levels of the label path; GetSeparator colors each one.
        /// </summary>
        private const string LEVEL_SEPARATOR = "▶";
        /// <summary>
        /// Returns itself, so a DataRef can stand wherever an IDataRef is expected, next to
        /// wrappers such as ProjectSuggestion.
        /// </summary>
        public DataRef Reference => this;

        public Project Project { get; private set; }

        public AbstractData Data { get; set; }
        public EDataLocation Location { get; private set; }
        public string InventoryElementID { get; private set; }
        public string BadgeID { get; private set; }
        public string SkillEvalID { get; private set; }
        public string BlockType { get; private set; }
        public BlockID BlockID { get; private set; }
        public Block Block { get; private set; }

        public Scene Scene { get; private set; }
        public ProjectScenery ProjectScenery { get; private set; }
        public bool SceneEdition { get; private set; }

        public string Name { get; private set; }
        public string UsageDisplay { get; private set; }
        public int IndexInUsage { get; private set; }
        public bool AssignedVar { get; set; }

        public object AdditionalData { get; set; }
        public string LabelPrefix { get; set; }

        public bool Visited { get; set; }
        public bool OpenIfScenarioOrGroup { get; set; }

        public DataRef() { }

        /// <summary>
        /// Reads each collector context field once, here, so later changes to the collector's
        /// fields do not change this reference.
        /// </summary>
        public DataRef(RefsCollector collector, AbstractData data = null, int index = 0, string name = null,
            string usageDisplay = null)
        {
            Project = collector.Project;
            Location = collector.location;
            ScenarioID = collector.scenarioID;
            InventoryElementID = collector.inventoryElementID;
            BadgeID = collector.badgeID;
            SkillEvalID = collector.skillEvalID;
            BlockType = collector.blockType;
            BlockID = collector.blockID;
            Block = collector.block;

            Scene = collector.scene;
            ProjectScenery = collector.projectScenery;
            SceneEdition = collector.sceneEdition;

            AdditionalData = collector.additionalData;

            Name = name;
            UsageDisplay = usageDisplay;
            Data = data;
            IndexInUsage = index;
        }
        /// <summary>
        /// With a null block, Location and all block fields keep their default values.
        /// </summary>
        public DataRef(Scenario scenario, Block block, AbstractData data)
        {
            Project = scenario.Project;
            ScenarioID = scenario.ID.Value;

            if(block != null)
            {
                Location = EDataLocation.Block;
                BlockType = block.Type;
                BlockID = new BlockID(block);
                Block = block;
            }

            Data = data;
        }
        /// <summary>
        /// Unlike the collector constructor above, this one takes only the project, the scenario id
        /// and the block, and leaves location, scene and the element ids unset.
        /// </summary>
        public DataRef(RefsCollector collector, Block block)
        {
            Project = collector.Project;
            ScenarioID = collector.scenarioID;

            if (block != null)
            {
                Location = EDataLocation.Block;
                BlockType = block.Type;
                BlockID = new BlockID(block);
                Block = block;
            }
        }
        /// <summary>
        /// Always points at the scene's start block, which must exist because its Type is read
        /// without a check.
        /// </summary>
        public DataRef(int scenarioID, Scene scene)
        {
            Project = scene.Project;
            ScenarioID = scenarioID;

            var block = scene.StartBlock;

            Location = EDataLocation.Block;
            BlockType = block.Type;
            BlockID = new BlockID(block);
            Block = block;
        }

        /// <summary>
        /// For these locations GetLabels adds no location or block part after the project, scenery
        /// or scenario name.
        /// </summary>
        public bool IsMainPageLocation()
        {
            return Location == EDataLocation.None || Location == EDataLocation.Project_ProjectScenery || Location == EDataLocation.Scenario_MainPage;
        }

        public DataRef SetAdditionalData(object data)
        {
            AdditionalData = data;
            return this;
        }

        public void SetNoInspector()
        {
            AdditionalData = REF_NO_INSPECTOR;
        }

        public bool AllowBlockInspector()
        {
            // Inspection is allowed only when there is data and the no-inspector marker was not
            // set; object.Equals compares the strings by value.
            return Data != null && !object.Equals(AdditionalData, REF_NO_INSPECTOR);
        }

        /// <summary>
        /// Builds both labels from the stored context; simpleRef ends up as the last level only,
        /// while fullRef is the whole path.
        /// </summary>
        public void GetLabels(out string simpleRef, out string fullRef)
        {
            fullRef = string.Empty;
            simpleRef = string.Empty;
            var project = Project;
            if (ScenarioID < 0)
            {
                if (IsMainPageLocation())
                {
                    if (ProjectScenery != null)
                    {
                        // Scenery labels begin with a separator, while plain project labels begin
                        // with the project name.
                        fullRef += GetSeparator(Project.MainColor) + ProjectScenery.Name.Value;

                    }
                    else
                    {
                        fullRef += project.Name.Value;
                    }
                }
                else
                {
                    fullRef += Location.GetLocalizedName();
                }
                simpleRef = fullRef;
            }
            else
            {
                var scenario = project.GetScenario(ScenarioID);
                var scenarioName = project.GetScenarioName(scenario);

                // TrimStart drops the separator's two leading spaces, so the full path starts at
                // the marker. A scenario "Intro" with the path group G and then block B gives "▶
                // Intro  ▶ G  ▶ B", with each marker colored, and the short label "B".
                fullRef += GetSeparator(Scenario.MainColor).TrimStart() +
                    scenarioName;
                simpleRef = scenarioName;

                if (!IsMainPageLocation())
                {
                    if (Location != EDataLocation.Block)
                    {
                        var locationText = Location.GetLocalizedName();
                        fullRef += GetSeparator(Scenario.MainColor) + 
                            locationText;
                        simpleRef = locationText;
                    }
                    else if (BlockID != null)
                    {
                        Graph graph = scenario.Graph;
                        // Ids are resolved in order: each group block swaps in its inner graph for
                        // the next id, and ids that are not found add nothing.
                        foreach (var id in BlockID.list)
                        {
                            var block = graph.GetBlock(id);
                            if (block != null)
                            {
                                fullRef += GetSeparator(block.GetColorToDisplay());
                                if (block is IGroupBlock groupBlock)
                                {
                                    graph = groupBlock.Graph;
                                }

                                fullRef += block.GetName();
                            }
                        }
                        // The short label uses the stored Block directly, not the path resolved
                        // above.
                        simpleRef = Block.GetName();
                    }
                }
            }

            if (!string.IsNullOrEmpty(LabelPrefix))
            {
                // The same prefix, wrapped by WithBrackets and made bold, goes ahead of both
                // labels.
                var prefix = LabelPrefix.WithBrackets().ToBold() + " ";
                simpleRef = prefix + simpleRef;
                fullRef = prefix + fullRef;
            }
        }

        private string GetSeparator(Color color)
        {
            // Two spaces, the colored level marker, then one space.
            return "  " + LEVEL_SEPARATOR.ToColored(color) + " ";
        }

    }
}
