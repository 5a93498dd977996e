/*
 * Models one scene of a project, stored in a data dictionary. Create binds every property to a key
 * of that dictionary and builds the scene's block graph. Most queries look up the scene's scenery
 * and keep only the character or media links whose slot index exists in it (GetUsedSlotLinks).
 * Those queries report used characters, animations and fonts, missing assets and error keys.
 * Preview images on disk are named after the scene ID. A content hash built from the used avatars
 * and medias tells whether the preview is obsolete. GetRefs fills a RefsCollector with what the
 * scene references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS
{
	public class Scene : DataObject
	{
		public const string SCENE_PREVIEWS_DIR = "ScenePreviews";

		/// <summary>
		/// Threshold for HasManyCharacters: a warning applies only above this count.
		/// </summary>
		public const int CHARACTERS_MAX_WARNING = 3;

		public StringData ID { get; private set; }
		public Graphs.Graph Graph { get; private set; }
		public StringData Name { get; private set; }
		public StringData SceneryID { get; private set; }
		public ObservableList<CharacterSlotLink> Characters { get; private set; }
		public ObservableList<MediaSlotLink> Medias { get; private set; }
		public ObservableList<SceneTransition> Transitions { get; private set; }
		public StringData View360Horizontal { get; private set; }
		public StringData View360Vertical { get; private set; }
		public BoolData KeepPrevious360View { get; private set; }
		/// <summary>
		/// When set, the scene is entered with its own transition: the one whose Input is the input it is entered by.
		/// </summary>
		public BoolData OverrideTransition { get; private set; }
		/// <summary>
		/// The color shown behind the scene, and as the transition color when the scenery stays the same.
		/// </summary>
		public ColorData BackgroundColor { get; private set; }
		/// <summary>
		/// The medias shown on the wall-media area of the scenery.
		/// </summary>
		public ObservableList<MediaSlotLink> WallMedias { get; private set; } = new ObservableList<MediaSlotLink>();
		/// <summary>
		/// Paths of medias loaded with the scene though it does not show them.
		/// </summary>
		public ObservableList<StringData> LaunchMediasPreloading { get; private set; } = new ObservableList<StringData>();
		/// <summary>
		/// The character slots the player uses for this scene; the same as Characters, which a
		/// replacement list (copies) takes the place of for the rest of the play.
		/// </summary>
		public List<CharacterSlotLink> Slots
		{
			get { return Characters.ToList(); }
			set { Characters = new ObservableList<CharacterSlotLink>(value); }
		}
		public StringData CreationDate { get; private set; }
		public IntData NumberEdition { get; private set; }
		public SceneBlock SceneBlock { get; private set; }
		public Project Project { get; set; }
		public SceneStartBlock StartBlock { get; private set; }

		/// <summary>
		/// Color given to the scene graph in Create.
		/// </summary>
		public static UnityEngine.Color MainColor { get; private set; } = StringExtensions.HexaToColor("#BB2176");

		public AdditionalDataObjectsContainer AdditionalData { get; private set; }

		public StringData SavedContentHash { get; private set; }

		/// <summary>
		/// Hash of the used avatars and medias when the preview was made; loaded from
		/// SavedContentHash and written back only by SavePreviewHash.
		/// </summary>
		string _contentHash;
	
		#region Constructors

		/// <summary>
		/// Project is taken from the block before Create runs, because Create passes it to the
		/// graph. The lists are built here so Create can bind them to data.
		/// </summary>
		public Scene(SceneBlock sceneBlock)
		{
			SceneBlock = sceneBlock;
			Project = sceneBlock.Project;
			Characters = new ObservableList<CharacterSlotLink>();
			Medias = new ObservableList<MediaSlotLink>();
			Transitions = new ObservableList<SceneTransition>();
		}

		#endregion

		#region Creation / Data

		protected override void Create(bool isNew)
		{
			// A stored scene without an ID gets a fresh random one, so preview file names always
			// have an ID to build on.
			ID = Data.GetOrCreate("id", "ID", "");
			if (ID.IsNullOrEmpty)
				ID.Value = GenerateNewID();

			Name = Data.GetOrCreate("n", "Name", "");
			SceneryID = Data.GetOrCreate("s", "Scenery", "_DEFAULT_");
			SavedContentHash = Data.GetOrCreate("o", "");
			_contentHash = SavedContentHash.Value;

			ListData tmpData;

			// Characters
			tmpData = Data.GetOrCreateList("c", "Avatars");
			BindUtils.Bind(tmpData, Characters);

			// Medias
			tmpData = Data.GetOrCreateList("m", "Medias");
			BindUtils.Bind(tmpData, Medias);

			// Transitions
			tmpData = Data.GetOrCreateList("t", "Transitions");
			BindUtils.Bind(tmpData, Transitions);

			View360Horizontal = Data.GetOrCreate("h", "");
			View360Vertical = Data.GetOrCreate("v", "");

			KeepPrevious360View = Data.GetOrCreate("k", false);
			OverrideTransition = Data.GetOrCreate("ot", "OverrideTransition", false);
			BackgroundColor = Data.GetOrCreateColor("bc", "BackgroundColor", "#000000");
			BindUtils.Bind(Data.GetOrCreateList("w", "WallMedias"), WallMedias);
			// Medias to preload are stored as plain strings; the converters map each list item to
			// StringData.
			new ListDataConverterBind<StringData>(Data.GetOrCreateList("lp", "LaunchMediasPreloading"), LaunchMediasPreloading).SetConverters(data => (StringData)data, path => path);

			// The current time is written only when the key is absent, so a loaded scene keeps its
			// creation date.
			CreationDate = Data.GetOrCreate("d", "CreationDate", Utils.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			NumberEdition = Data.GetOrCreate("e", "NumberEdition", 0);

			AdditionalData = new AdditionalDataObjectsContainer(Data.GetOrCreateDictionary("z", "AdditionalData"));

			// Graph
			DictionaryData graphData;
			// graphData stays null when the scene has no stored graph; that null case decides
			// below whether a new graph is made.
			Data.TryGetDictionary("Graph", out graphData);

			Graph = new Graph(Project, VTSEngine.Instance.SceneBlocksFactory, graphData);
			Graph.SetContainer(SceneBlock);
			Graph.MainColor = MainColor;

			// A new graph gets a start block linked to an end block. Its data is added under
			// "Graph" so it is saved with the scene and found next time.
			if (graphData == null)
			{
				// Add start & end blocks
				Block sb = Graph.AddBlock<SceneStartBlock>(new UnityEngine.Vector2(-320, 40));
				Block eb = Graph.AddBlock<SceneEndBlock>(new UnityEngine.Vector2(320, 64));
				Graph.AddLink(sb, eb);

				Data.Add("Graph", Graph.Data);
			}

			// Both root blocks must exist here, whether loaded or just added, and get a back
			// reference to this scene.
			StartBlock = Graph.GetRootBlock<SceneStartBlock>();
			StartBlock.Scene = this;
			Graph.GetRootBlock<SceneEndBlock>().Scene = this;
		}

		string GenerateNewID()
		{
			return StringUtils.RandomString(12);
		}

		#endregion

		/// <summary>
		/// Call after duplicating a scene. It gives the copy a new ID and copies each preview file
		/// whose name starts with the old ID under the new ID, keeping the rest of the name. For
		/// example, "abc_saved.jpg" with new ID "xyz" becomes "xyz_saved.jpg". The in-memory hash
		/// is reset to the saved one.
		/// </summary>
		public void OnCopy()
		{
			string oldSceneID = ID.Value;
			string previewsDir = Project.ScenePreviewsDir;

			// Change ID
			ID.Value = GenerateNewID();
			
			// Copy vignettes
			if (Directory.Exists(previewsDir))
			{
				// The pattern matches every file whose name begins with the old ID, including
				// contextualized and saved previews.
				string[] files = Directory.GetFiles(previewsDir, oldSceneID + "*");
				foreach (string filepath in files)
				{
					string f = Path.GetFileNameWithoutExtension(filepath);
					f = f.Substring(oldSceneID.Length);
					f = ID.Value + f;
					string newPath = FileUtils.RenameFile(filepath, f);
					File.Copy(filepath, newPath);
				}
			}

			// Restores the working hash from the stored one.
			_contentHash = SavedContentHash.Value;
		}

		public bool HasVignette()
		{
			return File.Exists(GetPreviewFile());
		}

		/// <summary>
		/// Get Preview File */ID.jpg
		/// </summary>
		public string GetPreviewFile()
		{
			return Path.Combine(Project.ScenePreviewsDir, ID.Value + ".jpg");
		}
		
		/// <summary>
		/// Move old preview to newest system. (replace {sceneID}_{projectContextID}.jpg by {sceneID}.jpg)
		/// </summary>
		/// <param name="previewPath"></param>
		public void MoveOldContextualizedPreviewTo(string previewPath)
		{
			string OldContextualizedPreviewPath = GetPreviewFileForCurrentContext();
			if (File.Exists(OldContextualizedPreviewPath))
				File.Move(OldContextualizedPreviewPath, previewPath);
		}

		/// <summary>
		/// Get Preview File for the current context, ID_ContextID.jpg
		/// </summary>
		private string GetPreviewFileForCurrentContext()
		{
			return Path.Combine(Project.ScenePreviewsDir, ID.Value + "_" + Project.ContextID.Value + ".jpg");
		}

		/// <summary>
		/// Get Preview File for the save, ID_saved.jpg
		/// </summary>
		public string GetSavedPreviewFile()
		{
			// For "<ID>.jpg" this builds "<ID>_saved.jpg" in the same folder.
			string name = Path.GetFileNameWithoutExtension(GetPreviewFile()) + "_saved";
			return FileUtils.RenameFile(GetPreviewFile(), name);
		}

		/// <summary>
		/// Keeps a copy of the current preview as the saved preview, overwriting any earlier one.
		/// Nothing happens when no preview exists.
		/// </summary>
		public void SavePreview()
		{
			string currentView = GetPreviewFile();

			if (File.Exists(currentView))
				File.Copy(currentView, GetSavedPreviewFile(), true);
		}

		/// <summary>
		/// Records the current avatar and media state as the one the preview matches, both in
		/// memory and in saved data.
		/// </summary>
		public void GenerateNewPreviewHash()
		{
			_contentHash = GeneratePreviewHash();
			SavePreviewHash();
		}

		public void SavePreviewHash()
		{
			SavedContentHash.Value = _contentHash;
		}

		/// <summary>
		/// Marks the current state as matching the preview without storing the hash in data.
		/// NumberEdition is set to 1.
		/// </summary>
		public void ForceAsAlreadyEdited()
		{
			_contentHash = GeneratePreviewHash();
			NumberEdition.Value = 1;
		}

		public bool IsPreviewObsolete()
		{
			// An empty hash means no preview state was recorded, so the preview never counts as
			// obsolete. Otherwise any change in used avatars or medias makes it obsolete.
			return !string.IsNullOrEmpty(_contentHash) && _contentHash != GeneratePreviewHash();
		}

		public bool HasCSceneryMissing()
		{
			// GetScenery is called with true. A result whose ID differs from SceneryID is taken to
			// mean the requested scenery was not found.
			ISceneryConfig sceneryConfig = Project.GetScenery(SceneryID.Value, true);
			return sceneryConfig.ID.Value != SceneryID.Value;
		}

		public bool HasCAvatarMissing()
		{
			return GetUsedCharacters().ContainsOne(c => c.HasMissingAvatar());
		}

		/// <summary>
		/// True when a character placed in a visible slot is absent from the project, or when a
		/// used character's avatar is missing.
		/// </summary>
		public bool HasMissingCharacters()
		{
			SceneryConfig sceneryConfig = Project.GetScenery(SceneryID.Value, true).Config;
			List<CharacterSlotLink> usedCharacters = GetUsedSlotLinks(Characters, sceneryConfig.CharacterSlots);
			foreach (CharacterSlotLink c in usedCharacters)
				if (Project.GetCharacter(c.CharacterID.Value) == null) 
					return true;

			return HasCAvatarMissing();
		}

		/// <summary>
		/// Getting hash representing the current state of use sceneries & avatars
		/// </summary>
		public string GeneratePreviewHash()
		{
			// The hash is "#" followed by each used character's avatar ID in slot order, then each
			// found media's path. For example, avatars A1 and A2 plus media "m.png" give
			// "#A1A2m.png". A character absent from the project adds nothing. A missing avatar
			// adds "#missing".
			StringBuilder sb = new StringBuilder();
			sb.Append("#");
			SceneryConfig sceneryConfig = Project.GetScenery(SceneryID.Value, true).Config;
			List<CharacterSlotLink> usedCharacters = GetUsedSlotLinks(Characters, sceneryConfig.CharacterSlots);
			foreach (CharacterSlotLink sl in usedCharacters)
			{
				Character c = Project.GetCharacter(sl.CharacterID.Value);

				if (c != null)
				{
					CAvatar avatar = CatalogManager.GetAssetByID<CAvatar>(c.AvatarID.Value);
					sb.Append(avatar != null ? avatar.ID.Value : "#missing");
				}
			}

			List<MediaSlotLink> medias = GetUsedSlotLinks(Medias, sceneryConfig.MediaSlots);
			foreach (MediaSlotLink ml in medias)
			{
				MediaElement media = MediaManager.Instance.GetMediaByPath(ml.Media.Value);

				if (media != null)
					sb.Append(media.Path);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Getting characters used in scene (ignoring slot index out of bound)
		/// </summary>
		public List<Character> GetUsedCharacters()
		{
			// Unlike GetUsedCharacterIDs, links whose character is not in the project are left
			// out.
			List<Character> usedCharacters = new List<Character>();
			SceneryConfig sceneryConfig = Project.GetScenery(SceneryID.Value, true).Config;
			List<CharacterSlotLink> characters = GetUsedSlotLinks(Characters, sceneryConfig.CharacterSlots);

			foreach (CharacterSlotLink sl in characters)
			{
				Character c = Project.GetCharacter(sl.CharacterID.Value);

				if (c != null)
					usedCharacters.Add(c);
			}

			return usedCharacters;
		}

		public HashSet<string> GetUsedCharacterIDs()
		{
			// Keeps the IDs of all visible links, even for characters the project no longer has.
			HashSet<string> usedCharacters = new HashSet<string>();
			SceneryConfig sceneryConfig = Project.GetScenery(SceneryID.Value, true).Config;
			List<CharacterSlotLink> characters = GetUsedSlotLinks(Characters, sceneryConfig.CharacterSlots);
			foreach (CharacterSlotLink sl in characters)
				usedCharacters.Add(sl.CharacterID.Value);

			return usedCharacters;
		}

		// Also search for animations into blocks subGraphs
		public HashSet<CPose> GetUsedAnimations()
		{
			HashSet<CPose> CPoses = new HashSet<CPose>();
			SceneryConfig sceneryConfig = Project.GetScenery(SceneryID.Value, true).Config;
			List<CharacterSlotLink> charSlotLinkList = GetUsedSlotLinks(Characters, sceneryConfig.CharacterSlots);
			// Maps character ID to its link so emotion entries can find the slot of their
			// character.
			Dictionary<string, CharacterSlotLink> idToCharSlotLink = new Dictionary<string, CharacterSlotLink>();
			foreach (CharacterSlotLink charSlotLink in charSlotLinkList)
				idToCharSlotLink.Add(charSlotLink.CharacterID.Value, charSlotLink);

			// 1 - Searching for emotions and poses into scene grahs
			foreach (Block block in Graph.GetBlocksRecursively())
			{
				// For each emotion entry the animation set depends on the character's gender and
				// base model, the slot's posture, the mood and the level. A level of 1 asks the
				// catalog for index 0.
				if (block is IEmotionBlock iEmotionBlock)
				{
					foreach (CharacterEmotionInfo charInfo in iEmotionBlock.GetCharactersEmotions())
					{
						// Ignoring Emotions with 0 level
						if (charInfo.Lvl == 0) continue;
						// Searching for emotion only on posed character
						if (idToCharSlotLink.TryGetValue(charInfo.CharacterId, out CharacterSlotLink charLink) && charLink.Slot.Value >= 0)
						{
							// using scenery default pose when no override or invalid value
							EPosture pose = sceneryConfig.CharacterSlots[charLink.Slot.Value].Posture.Value;
							// Gender and base model come from the project through the character
							// ID.
							Project.GetCharacterInfos(charInfo.CharacterId, out EBaseModel bm, out EGender g);

							EMood mood = EMood.Neutral;
							// If the mood text does not parse, TryParse sets mood to the enum's
							// default value.
							Enum.TryParse(charInfo.Mood, out mood);
							// Non-neutral moods add nothing when the project disallows emotive
							// animations.
							if (mood != EMood.Neutral && Project.AllowEmotiveAnimations.Value == false)
								continue;
							CPoses.UnionWith(CatalogManager.GetAvailablePoses(g, pose, bm, mood, charInfo.Lvl - 1));
						}
					}
				}

				// Searching poses
				if (block is IPoseBlock poseBlock)
				{
					// Pose blocks name poses directly. IDs absent from the catalog are logged and
					// skipped.
					IEnumerable<string> block_poseIds = poseBlock.GetPosesId();
					foreach (string poseId in block_poseIds)
					{
						CPose pose = CatalogManager.GetAssetByID<CPose>(poseId);
						if (pose != null)
							CPoses.Add(pose);
						else
							Utils.LogWarning("CatalogWarning : Referencing a missing pose with ID : " + poseId + ". It is then ignored.");
					}
				}
			}

			// 2 - Then adding used Idle pose for each posed character
			foreach (CharacterSlotLink charLink in charSlotLinkList)
			{
				// Each placed character also gets the neutral, level-0 poses for its slot's
				// posture.
				int charSlotLink_slot = charLink.Slot.Value;
				if (charSlotLink_slot >= 0 && charSlotLink_slot <= sceneryConfig.CharacterSlots.Count)
				{
					Character character = Project.GetCharacter(charLink.CharacterID.Value);
					if (character != null)
					{
						// using scenery default pose when no override or invalid value
						EPosture pose = sceneryConfig.CharacterSlots[charSlotLink_slot].Posture.Value;
						Project.GetCharacterInfos(character.ID.Value, out EBaseModel bm, out EGender g);
						CPoses.UnionWith(CatalogManager.GetAvailablePoses(g, pose, bm, EMood.Neutral, 0));
					}
				}
			}
			return CPoses;
		}

		public List<CharacterSlotLink> GetUsedCharacterSlotLinks()
		{
			SceneryConfig sceneryConfig = Project.GetScenery(SceneryID.Value, true).Config;
			return GetUsedSlotLinks(Characters, sceneryConfig.CharacterSlots);
		}

		/// <summary>
		/// Keeps links whose slot index is below the scenery's slot count and sorts them by slot.
		/// Only the upper bound is checked, so a link with a negative slot, such as the -1 default,
		/// stays in the list and sorts first. For example, with 3 slots, links on slots 4, 2 and -1
		/// give [-1, 2].
		/// </summary>
		public List<SL> GetUsedSlotLinks<SS, SL>(ObservableList<SL> list, IList<SS> scenerySlots) where SL : ScenerySlotLink
		{
			int maxVisibleSlots = scenerySlots.Count;
			List<SL> usedSlots = list.FindAll(sl => sl.Slot.Value < maxVisibleSlots);
			usedSlots.Sort((a, b) => a.Slot.Value.CompareTo(b.Slot.Value));
			return usedSlots;
		}

		/// <summary>
		/// Returns the lowest scenery slot index that no character link uses, or -1 when all slots
		/// are taken. For example, with 3 slots and links on 0 and 2, the result is 1.
		/// </summary>
		public int GetFirstAvailableCharacterSlotIndex()
		{
			SceneryConfig sceneryConfig = Project.GetScenery(SceneryID.Value, true).Config;
			for (int i = 0; i < sceneryConfig.CharacterSlots.Count; i++)
				if (!Characters.ContainsOne(S => S.Slot.Value == i))
					return i;

			return -1;
		}

		public List<StringData> GetBlocksCharacterIds()
		{
			// Each character block appends its IDs to the shared list, so the same ID can appear
			// more than once.
			List<StringData> outIDs = new List<StringData>();
			foreach (Block block in Graph.GetBlocksRecursively())
			{
				if (block is ICharacterBlock CharacterBlock)
				{
					CharacterBlock.GetCharactersID(outIDs);
				}
			}
			return outIDs;
		}
		public HashSet<string> GetUsedFonts()
		{
			// A set, so a font used by several blocks is listed once.
			HashSet<string> usedFonts = new HashSet<string>();
			foreach (Block block in Graph.GetBlocksRecursively())
			{
				if (block is IFontBlock FontBlock)
				{
					foreach (string str in FontBlock.GetFontsId())
						usedFonts.Add(str);
				}
			}
			return usedFonts;
		}

		/// <summary>
		/// Sets refs.scene, refs.scenery and the sceneEdition flag while collecting, so the nested
		/// calls know the context. These are cleared at the end. The scenery is looked up only when
		/// characters, medias or suggestions are searched.
		/// </summary>
		public void GetRefs(RefsCollector refs)
		{
			refs.sceneEdition = true;
			refs.scene = this;
			if (refs.searchCharacters || (refs.searchMedias && Medias.Count > 0) || refs.searchSuggestions)
				refs.scenery = Project.GetScenery(SceneryID.Value, false);
			else
				refs.scenery = null;

			// The 360 view values and each character's Condition are searched as expressions that
			// may reference variables.
			refs.SearchVariableRefsInExpression(View360Horizontal, null, 0);
			refs.SearchVariableRefsInExpression(View360Vertical, null, 0);
			foreach (CharacterSlotLink sl in Characters)
				refs.SearchVariableRefsInExpression(sl.Condition, null, 0);

			ISceneryConfig scenery = refs.scenery;
			refs.AddSceneryRef(SceneryID.Value);

			if (refs.searchCharacters)
			{
				// Without a looked-up scenery, up to 5 character slots and 1 media slot count as
				// visible.
				int maxVisibleSlots = (scenery == null) ? 5 : scenery.Config.CharacterSlots.Count;
				foreach (CharacterSlotLink sl in Characters)
					if (sl.Slot.Value < maxVisibleSlots) refs.AddSceneCharacterRef(sl.CharacterID, this);
			}

			int maxVisibleMedias = (scenery == null) ? 1 : scenery.Config.MediaSlots.Count;
			foreach (MediaSlotLink ml in Medias)
				if(ml.Slot.Value < maxVisibleMedias) refs.AddScenerySlotMediaRef(ml.Media, ml.Slot.Value);

			foreach (AdditionalDataObject dataObject in AdditionalData.DataObjects.Values)
				dataObject.GetRefs(refs);

			// References from the scene's graph are gathered through its scene block while the
			// context above is still set.
			SceneBlock.GetGraphRefs(refs);

			refs.scene = null;
			refs.scenery = null;
			refs.sceneEdition = false;
		}

		public bool HasManyCharacters()
		{
			int sceneryCharCount = Project.GetScenery(SceneryID.Value, true).Config.CharacterSlots.Count;
			int sceneCharCount = Characters.Count;
			// The smaller of the slot count and the link count must exceed the threshold. For
			// example, 5 slots and 4 characters give 4 > 3, so true. 3 slots and 6 characters give
			// 3, so false.
			return UnityEngine.Mathf.Min(sceneryCharCount, sceneCharCount) > CHARACTERS_MAX_WARNING;
		}

		#region GetDisplayText

		public string GetEnquotedName()
		{
			return GetDisplayableName().Enquote();
		}

		public string GetDisplayableName()
		{
			// An unnamed scene shows the localized "UnnamedScene" text.
			return Name.HasValue ? Name.Value : Loc.Get("UnnamedScene");
		}

		/// <summary>
		/// Returns a text key for the first problem found, checked in this order: missing scenery,
		/// missing avatar, obsolete preview. Returns null when none applies.
		/// </summary>
		public string GetError()
		{
			if (HasCSceneryMissing()) return "Block_Scene_MissingScenery";
			if (HasCAvatarMissing()) return "Block_Scene_MissingAvatar";
			if (IsPreviewObsolete()) return "Block_Scene_ObsoletePreview";
			return null;
		}

		#endregion
	}
}
