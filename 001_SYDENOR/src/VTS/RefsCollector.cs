using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.ExpressionParsing;

namespace SYDENOR.VTS
{
	/// <summary>
	/// Collects references to texts, medias, characters, sceneries and variables from a project
	/// and, when suggestions are searched, raises warnings. Enumerating it yields the collected
	/// texts.
	/// </summary>
	public class RefsCollector : IEnumerable<TextModelInfo>
	{
		public const string IGNORED_BLOCKS_KEY = "BlocksIgnoringConnectionWarnings";
		public const string TODO_MARKER = "TODO";
		public const string TASK_KEY = "TodoMarker";

		public EDataLocation location;
		/// <summary>The graph action scenario.</summary>
		public int scenarioID = -1;
		/// <summary>Current inventoryElement if any will be added.</summary>
		public string inventoryElementID;
		/// <summary>Current badge if any will be added.</summary>
		public string badgeID;
		/// <summary>Current skill evaluation if any will be added.</summary>
		public string skillEvalID;
		/// <summary>Type of the block which is currently analyzed.</summary>
		public string blockType;
		public Graphs.BlockID blockID;
		public Graphs.Block block;
		public Scene scene;
		public ISceneryConfig scenery;
		public ProjectScenery projectScenery;
		public bool sceneEdition;
		public object additionalData;

		/// <summary>The project that contains the data to parse.</summary>
		public Project Project { get; private set; }

		public readonly bool searchTexts;
		public readonly bool searchNotLocalizedTexts;
		public readonly bool searchMedias;
		public readonly bool searchCharacters;
		public readonly bool searchVariables;
		public readonly bool searchSuggestions;

		/// <summary>Wheter recursive methods or not.</summary>
		public bool Recursive { get; private set; }
		/// <summary>Indicates if custom function call should be cleared after a search or not.
		/// Default value is true.</summary>
		public bool ClearFunctionBlocks { get; set; } = true;

		/// <summary>
		/// Wheter the medias path will be resolved to get the corresponding media element or not.
		/// </summary>
		public bool DontGetMediaElements { get; set; }

		public int BlocksIgnoringConnectionWarnings { get; set; }

		/// <summary>List that contains every function block found which will be called.
		/// The key is the name of the group block which will be called.</summary>
		public Dictionary<string, GroupBlock> FunctionBlocks { get; set; } = new Dictionary<string, GroupBlock>();
		/// <summary>List that contains every function block name found which will be called.</summary>
		public HashSet<string> FunctionCallNames { get; private set; } = new HashSet<string>();

		/// <summary>List that contains every badge id used by the project.
		/// </summary>
		public HashSet<string> UsedBadges { get; private set; } = new HashSet<string>();
		/// <summary>List of texts found in the project.</summary>
		public List<TextModelInfo> Texts { get; private set; } = new List<TextModelInfo>();
		/// <summary>List that contains every query text that is not localized.
		/// </summary>
		public List<DataRef> NotLocalizedTexts { get; private set; } = new List<DataRef>();
		/// <summary>List that contains every media that are used directly in the project.</summary>
		public Dictionary<MediaElement, List<MediaRef>> Medias { get; private set; } = new Dictionary<MediaElement, List<MediaRef>>();
		/// <summary>Dictionary that contains every character visible in scene.
		/// Each list of character is associated with its scene.
		/// </summary>
		public Dictionary<Scene, HashSet<string>> CharactersByScenes { get; private set; } = new Dictionary<Scene, HashSet<string>>();
		/// <summary>Dictionary that contains every character referenced in sceeneries.
		/// The key is the character's ID.</summary>
		public Dictionary<string, List<DataRef>> CharactersVisibleInSceneries { get; private set; } = new Dictionary<string, List<DataRef>>();
		/// <summary>Dictionary that contains every character referenced in playing block that are visible in scene.
		/// The key is the character's ID.</summary>
		public Dictionary<string, List<DataRef>> VisibleCharactersInBlocks { get; private set; } = new Dictionary<string, List<DataRef>>();
		/// <summary>Dictionary that contains every character referenced in playing block that are not visible in scene.
		/// The key is the character's ID.</summary>
		public Dictionary<string, List<DataRef>> VoiceOverCharactersInBlocks { get; private set; } = new Dictionary<string, List<DataRef>>();
		/// <summary>Dictionary that contains every character referenced in playing block that are not towards a scene.
		/// The key is the character's ID.</summary>
		public Dictionary<string, List<DataRef>> OutSceneCharactersInBlocks { get; private set; } = new Dictionary<string, List<DataRef>>();
		/// <summary>List that contains every scenery refenced in Scene start block.
		/// The key is the scenery
		/// </summary>
		public Dictionary<string, List<DataRef>> SceneriesRefs { get; private set; } = new Dictionary<string, List<DataRef>>();
		/// <summary>Media references whose paths are not resolved to media elements.
		/// The key is the media path.
		/// </summary>
		public Dictionary<string, List<DataRef>> UnknownMedias { get; private set; } = new Dictionary<string, List<DataRef>>();

		/// <summary>Dictionary that contains every variable that are used directly and indirectly in
		/// a block. The key is the name of the variable and the values are variables with their type and every block that reference it.
		/// </summary>
		public Dictionary<string, List<DataRef>> Variables { get; private set; } = new Dictionary<string, List<DataRef>>();

		/// <summary>List that contains the suggestions for the project entered in the found data.
		/// </summary>
		public List<ProjectSuggestion> Suggestions { get; private set; } = new List<ProjectSuggestion>();
		public HashSet<Character> UsedVisibleCharacters { get; private set; } = new HashSet<Character>();

		/// <summary>
		/// The search flags depend on each other. Suggestions turn on every search, and searching
		/// variables also turns on texts and medias, because variables can sit inside text and
		/// media paths. Searching medias also turns on variables, because a media path can name a
		/// variable.
		/// </summary>
		public RefsCollector(Project project, bool recursive, bool texts, bool notLocalizedTexts, bool medias, bool characters, bool variables, bool suggestions = false)
		{
			this.Project = project;
			Recursive = recursive;
			searchNotLocalizedTexts = notLocalizedTexts;

			searchSuggestions = suggestions;
			if (suggestions)
			{
				searchTexts = true;
				searchMedias = true;
				searchCharacters = true;
				searchVariables = true;
			}
			else
			{
				searchTexts = texts || variables;
				searchMedias = medias || variables;
				searchCharacters = characters;
				searchVariables = medias || variables;
			}
		}

		/// <summary>
		/// Collects texts only and does not recurse, which is the minimum that
		/// ApplyOnCopyOnTextModels needs.
		/// </summary>
		public static RefsCollector CreateNonRecursiveTextsCollector(Project project)
		{
			return new RefsCollector(project, false, true, false, false, false, false);
		}

		/// <summary>
		/// Copies the location context of an existing reference, so that references added next
		/// point at the same place.
		/// </summary>
		public void CopyRef(DataRef dataRef)
		{
			location = dataRef.Location;
			scenarioID = dataRef.ScenarioID;
			inventoryElementID = dataRef.InventoryElementID;
			badgeID = dataRef.BadgeID;
			skillEvalID = dataRef.SkillEvalID;
			blockType = dataRef.BlockType;
			blockID = dataRef.BlockID;
			block = dataRef.Block;
			sceneEdition = dataRef.SceneEdition;
		}

		/// <summary>
		/// Calls OnCopy on every text model that the collectable reports.
		/// </summary>
		public static void ApplyOnCopyOnTextModels(IRefCollectable collectable, Project project)
		{
			RefsCollector collector = CreateNonRecursiveTextsCollector(project);
			collectable.GetRefs(collector);
			foreach (TextModelInfo textInfo in collector)
			{
				textInfo.TextModel.OnCopy();
			}
		}

		/// <summary>
		/// When suggestions are searched, connector ids are updated before the blocks are walked
		/// and cleared afterwards, so the ids exist only for the duration of this scan.
		/// </summary>
		public void GetGraphRefs(Graphs.Graph graph)
		{
			if (searchSuggestions)
			{
				graph.UpdateConnectorIds();
			}
			foreach (Graphs.Block block in graph.Blocks)
			{
				block.GetRefs(this);
			}
			if (searchSuggestions)
			{
				graph.ClearConnectorsInfo();
			}
		}

		public void AddText(TextModel target)
		{
			AddText("", "", target);
		}

		public void AddText(TextModel target, StringData characterID)
		{
			AddText("", "", target, characterID.Value);
		}

		public void AddText(string locationType, string titleKey, TextModel target, StringData characterID)
		{
			AddText(locationType, titleKey, target, characterID.Value);
		}

		/// <summary>
		/// Does nothing unless texts are searched. A spoken text whose character cannot be found in
		/// the project raises a missing-avatar warning.
		/// </summary>
		public void AddText(string locationType, string titleKey, TextModel target, string characterID = null)
		{
			if (searchTexts)
			{
				TextModelInfo info = new TextModelInfo(this, locationType, titleKey, target, characterID);
				Texts.Add(info);
				if (searchVariables && info.TextModel.IsVariable)
				{
					SearchVariableRefsInText(info);
				}
				if (searchSuggestions)
				{
					if (info.Spoken && Project.GetCharacter(info.CharacterID) == null)
					{
						AddSuggestion(ESuggestionType.Warning, info.Data, "Block_MissingAvatar");
					}
					SearchTodoMarker(info.TextModel.GetText(true));
				}
			}
		}

		public IEnumerator<TextModelInfo> GetEnumerator()
		{
			return Texts.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Texts.GetEnumerator();
		}

		/// <summary>
		/// Returns null when not-localized texts are not searched, so callers must check the result
		/// before using it.
		/// </summary>
		public DataRef AddNotLocalizedText(StringData textData, bool openBlockInspector = true)
		{
			if (searchNotLocalizedTexts)
			{
				DataRef dataRef = new DataRef(this, textData);
				NotLocalizedTexts.Add(dataRef);
				if (!openBlockInspector)
				{
					dataRef.SetNoInspector();
				}
				if (searchSuggestions)
				{
					SearchTodoMarker(textData, openBlockInspector);
				}
				return dataRef;
			}
			return null;
		}

		/// <summary>
		/// Uses a case-sensitive substring match, so only the exact upper-case marker is found. The
		/// suggestion carries the whole text as its format argument.
		/// </summary>
		public void SearchTodoMarker(StringData textData, bool openBlockInspector = true)
		{
			if (searchSuggestions)
			{
				if (textData.Value.Contains(TODO_MARKER))
				{
					ProjectSuggestion s = AddSuggestion(ESuggestionType.Warning, textData, TASK_KEY, textData.Value);
					if (!openBlockInspector && s != null && s.Reference != null)
					{
						s.Reference.SetNoInspector();
					}
				}
			}
		}

		public void AddMediaRef(StringData mediaPath, string nameKey = null)
		{
			AddMediaRef(mediaPath, 1.0f, nameKey);
		}

		/// <summary>
		/// Scales the screen ratio by the slot's distance, size and the scenery camera's field of
		/// view. For example, a slot at distance 167.5 with size 160x90 under a 30 field of view
		/// gives 1 × 1 × 1 = 1. Without a scenery or a matching slot, the ratio stays at 1.
		/// </summary>
		public void AddScenerySlotMediaRef(StringData mediaPath, int slotIndex, string nameKey = null)
		{
			float screenRatio = 1.0f;
			MediaSlot slot;
			if (scenery != null && scenery.Config.TryGetMediaSlot(slotIndex, out slot))
			{
				Vector3 slotPosition = slot.Position.Value;
				Vector2 slotSize = slot.Size.Value;
				// Assumes a slot position that is not zero, because a zero magnitude would divide
				// by zero.
				float slotArea = 167.5f / slotPosition.magnitude;
				float slotFOVx = slot.Size.Value.x / 160;
				float slotFOVy = slot.Size.Value.y / 90;
				float camFOV = 30 / scenery.Config.FieldOfView.Value;
				screenRatio = slotArea * Mathf.Max(slotFOVx, slotFOVy) * camFOV;
			}
			AddMediaRef(mediaPath, screenRatio, nameKey);
		}

		/// <summary>
		/// A "var:" path is recorded as a use of the named variable, not as a media. Its usage
		/// offset is 0 within the name that follows the prefix.
		/// </summary>
		public void AddMediaRef(StringData mediaPath, float screenRatio, string nameKey = null)
		{
			if ((!searchMedias && !searchVariables) || mediaPath.IsNullOrEmpty)
			{
				return;
			}
			if (MediaElement.IsVariableMedia(mediaPath.Value))
			{
				if (searchVariables)
				{
					string variableName = mediaPath.Value.Substring("var:".Length);
					SearchVariableRefsInExpression(mediaPath, variableName, 0, variableName);
				}
			}
			else if (searchMedias)
			{
				// When DontGetMediaElements is set, paths are grouped by string without being
				// resolved. A path that cannot be resolved is dropped silently unless suggestions
				// are searched.
				if (DontGetMediaElements)
				{
					this.UnknownMedias.AddInList(mediaPath.Value, new MediaRef(this, mediaPath, screenRatio, nameKey));
				}
				else
				{
					MediaElement media = MediaManager.Instance.GetMediaByPath(mediaPath.Value);
					if (media != null)
					{
						this.Medias.AddInList(media, new MediaRef(this, mediaPath, screenRatio, nameKey));
					}
					else if (searchSuggestions)
					{
						AddSuggestion(ESuggestionType.Warning, mediaPath, "MissingMedia");
					}
				}
			}
		}

		public bool IsReferenced(MediaElement media)
		{
			return this.Medias.ContainsKey(media) || IsReferencedInVariables(media);
		}

		/// <summary>
		/// Assignments do not count as references, only reads of the media's variable do. This
		/// method trims the variable name, while GetMediaReferences does not.
		/// </summary>
		public bool IsReferencedInVariables(MediaElement media)
		{
			if (Variables.TryGetValue(media.VariableName.Value.Trim(), out List<DataRef> refs))
			{
				return refs.ContainsOne(r => !r.AssignedVar);
			}
			return false;
		}

		public int GetReferencesCount(MediaElement media)
		{
			return GetMediaReferences(media).Count;
		}

		public List<DataRef> GetMediaReferences(MediaElement media)
		{
			List<DataRef> referenceCount = new List<DataRef>();
			if (this.Medias.TryGetValue(media, out List<MediaRef> mediaRefs))
			{
				referenceCount.AddRange(mediaRefs);
			}
			if (Variables.TryGetValue(media.VariableName.Value, out List<DataRef> refs))
			{
				referenceCount.AddRange(refs.FindAll(r => !r.AssignedVar));
			}
			return referenceCount;
		}

		/// <summary>
		/// Records a character as placed in a scene. The scene is taken as an argument rather than
		/// from the current scene field.
		/// </summary>
		public void AddSceneCharacterRef(StringData data, Scene scene)
		{
			if (searchCharacters)
			{
				DataRef dataRef = new DataRef(scenarioID, scene);
				dataRef.Data = data;
				CharactersVisibleInSceneries.AddInList(data.Value, dataRef);
				CharactersByScenes.AddInHashSet(scene, data.Value);
			}
		}

		public List<DataRef> GetCharacterReferencesInScenes(string characterID)
		{
			return GetDataReferences(CharactersVisibleInSceneries, characterID);
		}

		/// <summary>
		/// Sorts a character reference by context: no current scene means the reference is out of
		/// scene. Otherwise it counts as visible when the character is placed in the scene or is
		/// the player, and as a voice-over when it is not.
		/// </summary>
		public void AddCharacterRef(StringData data)
		{
			if (searchCharacters && data.HasValue)
			{
				// Relies on the scene's characters having been recorded before its blocks are
				// scanned; otherwise every character would be filed as a voice-over.
				if (scene == null)
				{
					OutSceneCharactersInBlocks.AddInList(data.Value, new DataRef(this, data));
				}
				else
				{
					if (IsCharacterValidForCurrentScene(data))
						VisibleCharactersInBlocks.AddInList(data.Value, new DataRef(this, data));
					else
						VoiceOverCharactersInBlocks.AddInList(data.Value, new DataRef(this, data));
				}
			}
		}

		private bool IsCharacterValidForCurrentScene(StringData data)
		{
			return data.Value == "_Player_" || (CharactersByScenes.TryGetValue(scene, out HashSet<string> appearingCharacters) && appearingCharacters.Contains(data.Value));
		}

		/// <summary>
		/// Despite its name, this method files the reference under visible characters.
		/// </summary>
		public void AddVoiceOverRef(StringData data)
		{
			if (searchCharacters && data.HasValue)
			{
				VisibleCharactersInBlocks.AddInList(data.Value, new DataRef(this, data));
			}
		}

		public List<DataRef> GetCharacterReferencesVisibleInBlocks(string characterID)
		{
			return GetDataReferences(VisibleCharactersInBlocks, characterID);
		}

		public List<DataRef> GetCharacterReferencesVoiceOver(string characterID)
		{
			return GetDataReferences(VoiceOverCharactersInBlocks, characterID);
		}

		private void SearchVariableRefsInText(TextModelInfo info)
		{
			if (!searchVariables)
				return;
			TextModel text = info.TextModel;
			if (!text.IsVariable)
				return;
			CopyRef(info);
			SearchVariableRefsInText(text.GetText(true));
		}

		/// <summary>
		/// Each index is the start of the variable in the raw text: the offset of its cell, plus
		/// its start inside the token, plus 1.
		/// </summary>
		public void SearchVariableRefsInText(StringData textData)
		{
			if (!searchVariables)
				return;
			var formattedText = new FormattedVariableText(textData.Value, null, null);
			if (!formattedText.ContainsVariables)
				return;

			int currentIndex = 0;
			foreach (var cell in formattedText.Cells)
			{
				if (cell.isVariable)
				{
					foreach (var variable in cell.variables)
					{
						AddVariableRef(variable.variableName, textData, currentIndex + variable.startIndex + 1, null, false);
					}
					currentIndex += cell.fullToken.Length;
				}
				else
				{
					currentIndex += cell.value.Length;
				}
			}
		}

		/// <summary>
		/// Scans the expression by hand and records every identifier outside string literals.
		/// Identifiers that start with a digit, operator words, constants and names followed by "("
		/// are skipped. The usage offset shifts the indices when the expression is a substring of
		/// the data, as with "var:" media paths.
		/// </summary>
		public void SearchVariableRefsInExpression(StringData refData, string usageDisplay = null, int usageOffset = 0, string expression = null)
		{
			if (!searchVariables)
				return;
			if (expression == null)
				expression = refData.Value;
			if (expression.Length == 0)
				return;
			AddNotLocalizedText(refData);

			bool ignoreNext = false;
			bool inString = false;
			StringBuilder variableBuilder = new StringBuilder();

			void tryAddReference(int index)
			{
				if (variableBuilder.Length > 0 && !char.IsDigit(variableBuilder[0]))
				{
					var name = variableBuilder.ToString();
					if (!ExpressionParser.IsBinaryOperatorIdentifier(name) && !ExpressionParser.IsConstantIdentifier(name))
					{
						if (ExpressionParser.IsFunctionIdentifier(name))
						{
							//check that it is a function call and not a variable starting like a function
							for (int nextIndex = index; nextIndex < expression.Length; ++nextIndex)
							{
								var next = expression[nextIndex];
								if (next == ' ')
									continue;
								if (next == '(')//function call, not a variable
									return;
							}
						}
						AddVariableRef(name, refData, index - name.Length + usageOffset, usageDisplay, false);
					}
				}
			}

			for (int index = 0; index < expression.Length; ++index)
			{
				char c = expression[index];
				if (!inString && ExpressionParser.IsValidIdentifierChar(c))
				{
					variableBuilder.Append(c);
				}
				else
				{
					tryAddReference(index);
					variableBuilder.Length = 0;
					// Backslashes toggle, so "\\\\" escapes itself. A quote closes a string only
					// when the character just before it is not an active escape.
					if (c == '\\')
						ignoreNext = !ignoreNext;
					else
					{
						if (c == '"')
						{
							if (!inString)
								inString = true;
							else if (!ignoreNext)
								inString = false;
						}
						ignoreNext = false;
					}
				}
			}
			// Flushes an identifier that reaches the end of the expression.
			tryAddReference(expression.Length);
		}

		public void AddVariable_Set(StringData data, object additionalData = null)
		{
			if (searchVariables)
			{
				AddVariableRef(data.Value, data, 0, null, true, true, additionalData);
			}
		}

		public void AddVariable_Get(StringData data, object additionalData = null)
		{
			if (searchVariables)
			{
				AddVariableRef(data.Value, data, 0, null, true, false, additionalData);
			}
		}

		/// <summary>
		/// An empty or null name is ignored. By default the whole data is also listed as a
		/// not-localized text.
		/// With showInList false the ref is kept out of the variable list.
		/// </summary>
		public void AddVariableRef(string variableName, StringData data, int index, string usageDisplay = null, bool addTextRef = true, bool assigned = false, object additionalData = null, bool showInList = true)
		{
			if (searchVariables && !String.IsNullOrEmpty(variableName))
			{
				DataRef dataRef = new DataRef(this, data, index, variableName, usageDisplay);
				dataRef.AssignedVar = assigned;
				dataRef.AdditionalData = additionalData;
				if (showInList)
					Variables.AddInList(variableName, dataRef);
				if (addTextRef)
				{
					DataRef textData = AddNotLocalizedText(data);
					if (textData != null)
					{
						textData.AdditionalData = additionalData;
					}
				}
			}
		}

		public ProjectSuggestion AddSuggestion(ESuggestionType type, AbstractData data, string key, params object[] formatArgs)
		{
			if (searchSuggestions)
			{
				var suggestion = new ProjectSuggestion(new DataRef(this, data), type, key, formatArgs);
				Suggestions.Add(suggestion);
				return suggestion;
			}
			return null;
		}

		public void AddSuggestionForRef(ESuggestionType type, DataRef reference, string key, params object[] formatArgs)
		{
			if (searchSuggestions)
			{
				Suggestions.Add(new ProjectSuggestion(reference, type, key, formatArgs));
			}
		}

		public bool IsCharacterUsed(Character character)
		{
			return UsedVisibleCharacters.Contains(character) || VisibleCharactersInBlocks.ContainsKey(character.ID.Value);
		}

		public void AddSceneryRef(string sceneryID)
		{
			// Requires a current scene, since the reference points at that scene's start block.
			SceneriesRefs.AddInList(sceneryID, new DataRef(this, scene.StartBlock));
		}

		public List<DataRef> GetSceneryReferences(string sceneryID)
		{
			return GetDataReferences(SceneriesRefs, sceneryID);
		}

		private List<DataRef> GetDataReferences(Dictionary<string, List<DataRef>> DataRefs, string key)
		{
			if (DataRefs.TryGetValue(key, out List<DataRef> dataRefs))
				return dataRefs;
			else
				return new List<DataRef>();
		}
	}
}
