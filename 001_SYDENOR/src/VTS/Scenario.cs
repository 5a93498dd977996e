using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS
{
    /// <summary>
    /// Represents a challenge or scenario in the project.
    /// </summary>
    public class Scenario : NamedDataObject, IRefCollectable, IProjectElement
	{
		public Project Project { get; set; }

		/// <summary>
		/// Gets the index of the scenario in the project.
		/// </summary>
		public int Index
		{
			get { return Project.GetAllScenarios().IndexOf(this); }
		}

		/// <summary>
		/// Gets or sets the unique identifier of the scenario.
		/// </summary>
		public IntData ID { get; set; }

		/// <summary>
		/// Gets the author of the scenario.
		/// </summary>
		public StringData Author { get; private set; }

		/// <summary>
		/// Gets the synopsis of the scenario.
		/// </summary>
		public TextModel Description { get; private set; }

		/// <summary>
		/// Gets the vignette image of the scenario.
		/// </summary>
		public StringData Vignette { get; private set; }

		/// <summary>
		/// Gets the options of the scenario.
		/// </summary>
		public DictionaryData Options { get; private set; }

		/// <summary>
		/// Gets whether the total duration of the scenario should be limited by a timer.
		/// </summary>
		public BoolData TimerLimited { get; private set; }

		/// <summary>
		/// Gets whether the timer should be displayed in the scenario player.
		/// </summary>
		public BoolData TimerDisplayed { get; private set; }

		/// <summary>
		/// Gets whether the timer should count down.
		/// </summary>
		public BoolData TimerCountDown { get; private set; }

		/// <summary>
		/// Gets the time limit of the scenario, set directly in seconds.
		/// </summary>
		public IntData TimeLimit { get; private set; }

		/// <summary>
		/// Gets whether the scenario should compute a score.
		/// </summary>
		public BoolData UseScore { get; private set; }

		/// <summary>
		/// Gets the display mode for skills.
		/// </summary>
		public IntEnumData<ESkillDisplayMode> ScoreDisplayMode { get; private set; }

		/// <summary>
		/// Gets whether the score should be displayed in the scenario debriefing.
		/// </summary>
		public BoolData ShowScore { get; private set; }

		/// <summary>
		/// Gets whether the scenario statistics should be displayed in the scenario debriefing.
		/// </summary>
		public BoolData ShowStats { get; private set; }

		/// <summary>
		/// Gets the estimated duration of the scenario in minutes.
		/// </summary>
		public IntData DurationInMinutes { get; private set; }

		/// <summary>
		/// Gets the creation date of the scenario.
		/// </summary>
		public StringData CreationDate { get; private set; }

		/// <summary>
		/// Gets the date of the last time the scenario was opened in the editor.
		/// </summary>
		public StringData LastOpenedDate { get; private set; }

		/// <summary>
		/// Gets the edition number, incremented each time the scenario is opened in the editor.
		/// </summary>
		public IntData NumberEdition { get; private set; }

		/// <summary>
		/// Gets the list of skill evaluations for this scenario.
		/// </summary>
		public ObservableList<SkillEvaluationInfo> SkillEvals { get; private set; }

		public ListData SkillEvalsData { get; private set; }

		/// <summary>
		/// Gets whether the conversation history should be displayed in the player.
		/// </summary>
		public BoolData ShowConversationHistory { get; private set; }

		/// <summary>
		/// Gets the inventory title that displays the score of the player.
		/// </summary>
		public TextModel InventoryTitle { get; private set; }

		public ListData InventoryGroupsData { get; private set; }

		/// <summary>
		/// Gets the inventory elements for this scenario.
		/// </summary>
		public ObservableList<InventoryGroup> InventoryGroups { get; private set; }

		/// <summary>
		/// Gets the variables to set at start for this scenario.
		/// </summary>
		public ObservableList<VarSetter> VariableInitializations { get; private set; }

		/// <summary>
		/// Gets the expression that, if evaluated to true, allows the player to access this scenario.
		/// </summary>
		public StringData AccessCondition { get; private set; }

		/// <summary>
		/// Container for additional data objects.
		/// </summary>
		public AdditionalDataObjectsContainer AdditionalData { get; private set; }

		/// <summary>
		/// Gets the graph of the scenario, containing the blocks of the scenario.
		/// </summary>
		public ScenarioGraph Graph { get; private set; }

		/// <summary>
		/// Gets the start block of the scenario, where it starts when the player opens it.
		/// </summary>
		public ScenarioStartBlock StartBlock { get; private set; }

		/// <summary>
		/// Gets the end block of the scenario, where the scenario is finished and the statistics and score are displayed.
		/// </summary>
		public ScenarioEndBlock EndBlock { get; private set; }

		public Scenario()
			: base()
		{
			SkillEvals = new ObservableList<SkillEvaluationInfo>();
			InventoryGroups = new ObservableList<InventoryGroup>();
			VariableInitializations = new ObservableList<VarSetter>();
		}

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			// -1 marks a scenario with no stored ID; it then takes the project's current
			// NumberScenario value, so a loaded scenario keeps its saved ID.
			ID = Data.GetOrCreate("id", "ScenarioId", -1);
			if (ID.Value == -1)
				ID.Value = Project.NumberScenario.Value;

			Author = Data.GetOrCreate("a", "Author", "");
			CreationDate = Data.GetOrCreate("cd", "CreationDate", Utils.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			// A fresh scenario starts with LastOpenedDate equal to CreationDate, so the two differ
			// only once the scenario has been opened again.
			LastOpenedDate = Data.GetOrCreate("ld", "LastOpenedDate", CreationDate.Value);
			NumberEdition = Data.GetOrCreate("e", "NumberEdition", 0);

			Description = TextModel.GetOrCreateTextModel(Data, "d", "Description", true);
			Options = Data.GetOrCreateDictionary("o", "Options");
			Vignette = Options.GetOrCreate("v", "Vignette", "");
			ShowConversationHistory = Options.GetOrCreate("h", "ShowConversationHistory", true);
			TimeLimit = Options.GetOrCreate("t", "Timer", 0);
			TimerDisplayed = Options.GetOrCreate("td", "TimerDisplayed", false);
			TimerCountDown = Options.GetOrCreate("tc", "TimerCountDown", true);
			TimerLimited = Options.GetOrCreate("tl", "TimerLimited", false);
			UseScore = Options.GetOrCreate("u", "UseScore", true);
			ShowScore = Options.GetOrCreate("sc", "ShowScore", true);
			// ShowStats defaults to the current UseScore value, so a scenario created without
			// scoring also hides its statistics unless set otherwise.
			ShowStats = Options.GetOrCreate("s", "ShowStats", UseScore.Value);
			DurationInMinutes = Options.GetOrCreate("dm", 0);
			SkillEvalsData = Data.GetOrCreateList("sk", "Skills");
			BindUtils.Bind(SkillEvalsData, SkillEvals);
			// The skill list must be bound before the branch below, because both the new-scenario
			// loop and CheckScenarioSkills work through SkillEvals.
			ScoreDisplayMode = Data.GetOrCreateIntEnum<ESkillDisplayMode>("skd", ESkillDisplayMode.Star);
			// A new scenario gets one evaluation entry per project skill, in project order; a
			// loaded one is checked against the project's skills instead.
			if (isNew)
			{
				foreach (Skill skill in Project.Skills)
				{
					SkillEvaluationInfo skillEvalInfo = new SkillEvaluationInfo();
					skillEvalInfo.Create(null);
					skillEvalInfo.SkillID.Value = skill.ID.Value;
					SkillEvals.Add(skillEvalInfo);
				}
			}
			else
			{
				ScoreData.CheckScenarioSkills(this);
			}

			InventoryTitle = TextModel.GetOrCreateTextModel(Data, "ivt", "InventoryTitle", true);
			InventoryGroupsData = Data.GetOrCreateList("iv", "Inventory");
			BindUtils.Bind(InventoryGroupsData, InventoryGroups);
			BindUtils.Bind(Data.GetOrCreateList("v", "VariableInitializations"), VariableInitializations);
			AccessCondition = Data.GetOrCreate("ac", "AccessCondition", string.Empty);

			AdditionalData = new AdditionalDataObjectsContainer(Data.GetOrCreateDictionary("z", "AdditionalData"));

			// graphData stays null when no "Graph" entry exists, which is the signal below to
			// build a default graph.
			Data.TryGetDictionary("Graph", out DictionaryData graphData);
			Graph = new ScenarioGraph(Project, VTSEngine.Instance.ScenarioBlocksFactory, graphData) {
				MainColor = MainColor,
				Scenario = this
			};

			// Default layout is start, one scene, end, linked in that order; the graph data is
			// only added to Data after the blocks and links exist, so the saved dictionary holds
			// them.
			if (graphData == null)
			{
				StartBlock = Graph.AddBlock<ScenarioStartBlock>(new Vector2(-320F, 64F));
				Block sceneBlock = Graph.AddBlock<SceneBlock>(new Vector2(-13F, 95F));

				EndBlock = Graph.AddBlock<ScenarioEndBlock>(new Vector2(320F, 64F));

				Graph.AddLink(StartBlock, sceneBlock);
				Graph.AddLink(sceneBlock, EndBlock);

				Data.Add("Graph", Graph.Data);
			}
			else
			{
				// For a loaded graph the start and end blocks are looked up among root blocks
				// only, not inside groups.
				StartBlock = Graph.GetRootBlock<ScenarioStartBlock>();
				EndBlock = Graph.GetRootBlock<ScenarioEndBlock>();
			}
		}

		public override void OnCopy()
		{
			// Text models are handled first, then the opened date is reset, and then each block is
			// told it was pasted; the caller is responsible for assigning a new ID (see
			// ScenarioGroup.OnCopy).
			RefsCollector.ApplyOnCopyOnTextModels(this, Project);

			LastOpenedDate.Value = Utils.Now.ToString("yyyy-MM-dd HH:mm:ss");

			foreach (Block block in Graph.Blocks)
				block.OnPaste();
		}

		public void GetRefs(RefsCollector refs)
		{
			// scenarioID is set for the whole collection and reset to -1 at the end, so every
			// reference gathered in between is tagged with this scenario.
			refs.scenarioID = ID.Value;

			// Update function blocks and calls
			foreach (Block block in GetBlocksRecursively())
			{
				// Function definitions are keyed by name, so a later function group with the same
				// name replaces an earlier one; call names are only added, not matched here.
				if (block is GroupBlock groupBlock && groupBlock.IsFunction.Value)
				{
					refs.FunctionBlocks[groupBlock.Name.Value] = groupBlock;
				}
				else if (block is FunctionCallBlock functionCallBlock)
				{
					refs.FunctionCallNames.Add(functionCallBlock.FunctionName.Value);
				}
			}

			// location is reassigned before each section so that each reference is recorded under
			// the page it was found on.
			refs.location = EDataLocation.Scenario_MainPage;
			refs.AddText("Recap_Title_ScenarioList", "Recap_Element_Name", Name);
			refs.AddText("Recap_Title_ScenarioList", "Recap_Element_Synopsis", Description);
			refs.AddMediaRef(Vignette, 0.4F, "ScenarioPage_ParamsPage_Preview");
			refs.SearchVariableRefsInExpression(AccessCondition, null, 0, null);

			foreach (AdditionalDataObject additionalData in AdditionalData.DataObjects.Values)
				additionalData.GetRefs(refs);

			refs.location = EDataLocation.Scenario_Inventory;
			refs.AddText("Recap_Title_Inventory", "", InventoryTitle);

			foreach (InventoryGroup inventoryGroup in InventoryGroups)
				inventoryGroup.GetRefs(refs);

			refs.location = EDataLocation.Scenario_Evaluation;
			foreach (SkillEvaluationInfo evaluation in SkillEvals)
			{
				// Find returns null when an evaluation points at a skill that the project no
				// longer holds, and the next line reads skill.Name without a check.
				Skill skill = Project.Skills.Find(s => s.ID.Value == evaluation.SkillID.Value);
				string skillName = skill.Name.GetText(true).Value;

				foreach (SkillEvaluationRule rule in evaluation.Rules)
				{
					// The label has the form "#Name (min:max) :", for example "#Listening (0:5) :"
					// for a rule whose Min is 0 and Max is 5.
					refs.AddText("Recap_Title_SkillsEvaluation", "#" + skillName + " (" + rule.Min.Value + ":" + rule.Max.Value + ") :", rule.Comment);
				}
			}

			refs.location = EDataLocation.Scenario_VariableTests;
			foreach (VarSetter tester in VariableInitializations)
			{
				refs.AddVariable_Set(tester.VariableName);
				refs.SearchVariableRefsInExpression(tester.Expression, null);
			}

			// Graph blocks are only visited for recursive collections; the scenario-level settings
			// above are always collected.
			if (refs.Recursive)
				refs.GetGraphRefs(Graph);

			// With ClearFunctionBlocks set, function data gathered for this scenario does not
			// carry over into the next scenario's collection.
			if (refs.ClearFunctionBlocks)
			{
				refs.FunctionBlocks.Clear();
				refs.FunctionCallNames.Clear();
			}

			refs.scenarioID = -1;
		}

		/// <summary>
		/// Gets the inventory element corresponding to a specific identifier.
		/// </summary>
		/// <param name="id">The identifier of the element.</param>
		/// <returns>The inventory element having a specific identifier.</returns>
		public InventoryElement GetInventoryElementById(string id)
		{
			foreach (InventoryGroup group in InventoryGroups)
			{
				foreach (InventoryElement element in group.Elements)
				{
					if (element.ID.Value == id)
						return element;
				}
			}

			return null;
		}

		/// <summary>
		/// Indicates whether <see cref="TimeLimit"/> is considered to be set.
		/// </summary>
		/// <returns><c>true</c> if the time limit is considered to be set, <c>false</c> otherwise</returns>
		public bool HasValidTimeLimit()
		{
			// Both conditions are required: a zero or negative TimeLimit counts as unset even when
			// TimerLimited is on.
			return TimerLimited.Value && TimeLimit.Value > 0;
		}

		/// <summary>
		/// Gets the list of the skills used by this scenario.
		/// </summary>
		/// <returns>The list of used skills, in the order they are defined in the project.</returns>
		public ObservableList<Skill> GetUsedSkills()
		{
			// Filtering Project.Skills rather than SkillEvals keeps the project's skill order, and
			// a skill is returned only if its evaluation is flagged Used.
			return new ObservableList<Skill>(Project.Skills.FindAll(s => SkillEvals.ContainsOne(
				sk => sk.SkillID.Value == s.ID.Value && sk.Used.Value)));
		}

		/// <summary>
		/// A null or empty contextID means every context is scanned. Each entry is
		/// "language/reference", so the same reference under two languages gives two entries.
		/// </summary>
		public HashSet<string> GetUsedVoiceFiles(string contextID = null)
		{
			HashSet<string> voices = new HashSet<string>();
			// Text references are collected from the whole project, so the loop below keeps only
			// spoken texts whose ScenarioID matches this scenario.
			RefsCollector refs = Project.GetTextsRefs(true);

			foreach (Context context in Project.Contexts)
			{
				if (!string.IsNullOrEmpty(contextID) && context.ID.Value != contextID)
					continue;

				string cid = context.ID.Value;

				foreach (TextModelInfo tmi in refs.Texts)
				{
					if (!tmi.Spoken)
						continue;

					if (tmi.ScenarioID != ID.Value)
						continue;

					Character character = Project.GetCharacter(tmi.CharacterID);
					if (character == null)
						continue;

					ContextCharacter cc = Project.GetContextCharacter(character, cid);
					if (cc == null)
						continue;

					string lang = cc.Language.Value + "/";

					SpokenText spokenText = VoiceManager.GetSpokenText(character, cid, cc, tmi.TextModel.GetSpeech(cid));
					if (!string.IsNullOrEmpty(spokenText.Reference))
						voices.Add(lang + spokenText.Reference);
				}
			}

			return voices;
		}

		/// <summary>
		/// Gets the list of the function names.
		/// </summary>
		/// <returns>The list of the function names, in alphabetical order.</returns>
		public List<string> GetAllFunctionNames()
		{
			// The HashSet removes names shared by several function groups before sorting.
			HashSet<string> names = new HashSet<string>();
			foreach (GroupBlock block in GetBlocksRecursively<GroupBlock>())
			{
				if (block.IsFunction.Value)
					names.Add(block.Name.Value);
			}
			List<string> res = new List<string>(names);
			res.Sort();
			return res;
		}

		/// <summary>
		/// Gets all the blocks of the scenario.
		/// </summary>
		/// <returns>The list of the blocks.</returns>
		public List<Block> GetBlocksRecursively()
		{
			return Graph.GetBlocksRecursively();
		}

		/// <summary>
		/// Gets all blocks of a specific type.
		/// </summary>
		/// <typeparam name="T">The type of the block.</typeparam>
		/// <returns>The list of the blocks of a given type.</returns>
		public List<T> GetBlocksRecursively<T>()
			where T : Block
		{
			return Graph.GetBlocksRecursively<T>();
		}

		/// <summary>
		/// Gets a scene of the scenario.
		/// </summary>
		/// <param name="sceneID">The ID of the scene.</param>
		/// <returns>The scene</returns>
		public Scene GetScene(string sceneID)
		{
			SceneBlock block = GetSceneBlock(sceneID);
			return block == null ? null : block.Scene;
		}

		/// <summary>
		/// Gets a scene block of the scenario.
		/// </summary>
		/// <param name="sceneID">The ID of the scene of the block.</param>
		/// <returns>The scene block having a specific scene identifier</returns>
		public SceneBlock GetSceneBlock(string sceneID)
		{
			return GetSceneBlockRecursively(Graph, sceneID);
		}

		private static SceneBlock GetSceneBlockRecursively(Graph graph, string sceneID)
		{
			// Each level is searched fully before any group is descended into, so a match nearer
			// the top wins over one inside a group.
			foreach (Block block in graph.Blocks)
			{
				if (block is SceneBlock sceneBlock && sceneBlock.Scene.ID.Value == sceneID)
					return sceneBlock;
			}

			foreach (Block block in graph.Blocks)
			{
				if (block is GroupBlock groupBlock)
				{
					SceneBlock result = GetSceneBlockRecursively(groupBlock.Graph, sceneID);
					if (result != null)
						return result;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the blocks that are above a scene block, meaning that the player sees the scene at them or can go to a scene. Their value of <see cref="ExecutionInfo.SelectedScene"/> may be not null.
		/// </summary>
		/// <returns>The list of the blocks</returns>
		public List<Block> GetBlocksAboveScenes()
		{
			List<Block> blocks = new List<Block>();
			GetBlocksAboveScenesRecursively(Graph, blocks);
			return blocks;
		}

		/// <summary>
		/// Gets the scene blocks.
		/// </summary>
		/// <returns>The list of the scene blocks</returns>
		public List<SceneBlock> GetSceneBlocks()
		{
			// Reuses the generic walk with T = SceneBlock, so only scene blocks are collected, at
			// any depth.
			List<SceneBlock> blocks = new List<SceneBlock>();
			GetBlocksAboveScenesRecursively(Graph, blocks);
			return blocks;
		}

		/// <summary>
		/// The walk is depth-first: a group block is added when it matches T, and then its inner
		/// graph is entered right after it.
		/// </summary>
		private static void GetBlocksAboveScenesRecursively<T>(Graph graph, List<T> blocks)
			where T : Block
		{
			foreach (Block block in graph.Blocks)
			{
				if (block is T tBlock)
					blocks.Add(tBlock);

				if (block is GroupBlock)
					GetBlocksAboveScenesRecursively(((GroupBlock)block).Graph, blocks);
			}
		}

		public static Color MainColor { get; } = "#4B7FC6".HexaToColor();
	}

	/// <summary>
	/// Represents a group of scenarios.
	/// </summary>
	public class ScenarioGroup : NamedDataObject, IProjectElement
	{
		public Project Project { get; set; }

		/// <summary>
		/// Gets the scenarios in this group.
		/// </summary>
		public ObservableList<Scenario> Scenarios { get; private set; }

		public ScenarioGroup()
			: base()
		{
			Scenarios = new ObservableList<Scenario>();
		}

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			Project.Bind(Data.GetOrCreateList("Scenarios"), Scenarios);
		}

		public override void OnCopy()
		{
			base.OnCopy();

			foreach (Scenario scenario in Scenarios)
			{
				// The counter is increased before assignment, so each copied scenario takes a
				// number one greater than the last issued, and copies never reuse the ID of their
				// source.
				++Project.NumberScenario.Value;
				scenario.ID.Value = Project.NumberScenario.Value;
				scenario.OnCopy();
			}
		}

		public void GetRefs(RefsCollector refs, int scenarioCount)
		{
			refs.location = EDataLocation.Project_MainPage;
			// The group name is recorded only when scenarioCount is greater than 1.
			if (scenarioCount > 1)
				refs.AddText("Recap_Title_ScenarioList", "Recap_Element_Group", Name);

			if (refs.Recursive)
			{
				foreach (Scenario scenario in Scenarios)
					scenario.GetRefs(refs);
			}
		}
	}
}
