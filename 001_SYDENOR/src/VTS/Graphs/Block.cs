/*
 * Models one node of a graph. Its serialized fields live in the DataObject's Data dictionary, and
 * Create wires typed accessors for ID, name, position, parameters and note onto that data. The
 * constructor takes type, color and category from the engine's BlockInfo. SetOwner attaches the
 * containing Graph, and Create must run before connectors, refs or Destroy are used. Connectors
 * are held twice, as serialized ListData and as ObservableLists of BlockConnector, linked by two
 * converter binds. Subclasses supply Init and InitConnectors, and can override hooks for refs,
 * display names and extra data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// Class to model blocks.
    /// </summary>
    public abstract class Block : DataObject, IRefCollectable
    {

        public const string BLOCK_TYPE_KEY = "BlockType";
        public const string ID_KEY = "ID";
        public const string POS_KEY = "c";
        public const float IMAGE_ZOOM_SCREEN_RATIO = 0.83f;

        public virtual int Variant => -1;

        public static Color BackColor { get; private set; } = new Color(0, 0, 0, 0.55f);
        public IntData ID { get; private set; }
        public StringData PositionData { get; private set; }
        /// <summary>
        /// The position is stored as a serialized string, so every get parses PositionData and
        /// every set re-serializes it. It can only be used after Create has assigned PositionData.
        /// </summary>
        public Vector2 Position2D
        {
            get { return Vector2Utils.Create(PositionData.Value); }
            set { PositionData.Value = value.Serialize2(); }
        }
        public StringData Name { get; private set; }
        public DictionaryData Parameters { get; private set; }
        public ObservableValue<bool> AllowInputCreation { get; protected set; }
        public ObservableValue<bool> AllowOutputCreation { get; protected set; }
        public ObservableList<BlockConnector> Inputs { get; private set; }
        private ListDataConverterBind<BlockConnector> _inputsBind;
        /// <summary>
        /// First() throws on an empty list, so this needs at least one input connector.
        /// FirstOutputID has the same requirement for Outputs.
        /// </summary>
        public int FirstInputID => Inputs.First().ID.Value;
        public ObservableList<BlockConnector> Outputs { get; private set; }
        private ListDataConverterBind<BlockConnector> _outputsBind;
        public int FirstOutputID => Outputs.First().ID.Value;
        public string Type { get; set; }
        public int Version { get; protected set; }

        public bool HasInputs { get; protected set; }
        public bool HasOutputs { get; protected set; }
        public bool IsStartBlock { get; protected set; }
        public bool IsEndBlock { get; protected set; }
        public bool Deletable { get; protected set; }

        public Color Color { get; protected set; }
        public int Category { get; protected set; }

        public Graph Owner { get; private set; }
        public Project Project { get; private set; }

        public bool HasParams { get; protected set; }

        public bool EditableParamsInReviewer { get; protected set; }

        public StringData Note { get; private set; }
        public BoolData SearchNotConnectedSuggestions { get; private set; }
        protected ListData _inputsData;
        protected ListData _outputsData;

        public BlockInfo BlockInfo { get; private set; }

        /// <summary>
        /// True only while Init runs during Create for a new block, so a subclass Init can tell a
        /// fresh block from loaded data.
        /// </summary>
        protected bool _isNew;
        protected int _defaultConfig;

        public Block(string type)
        {
            Type = type;
            Version = 1;

            Color = Color.white;
            HasInputs = true;
            HasOutputs = true;
            Deletable = true;

            AllowInputCreation = new ObservableValue<bool>(false);
            AllowOutputCreation = new ObservableValue<bool>(false);
            Inputs = new ObservableList<BlockConnector>();
            Outputs = new ObservableList<BlockConnector>();

            HasParams = true;

            EditableParamsInReviewer = false;

            // The registry entry replaces the initial values: Type becomes the registered type
            // string, and the white Color and the category come from that entry.
            BlockInfo = VTSEngine.Instance.GetBlockInfo(type);

            Type = BlockInfo.type;
            Color = BlockInfo.color;
            Category = (int)BlockInfo.category;
        }

        protected abstract void Init(DictionaryData parameters);

        protected abstract void InitConnectors();

        /// <summary>
        /// Set the container of the Block.
        /// </summary>
        public virtual void SetOwner(Graph owner)
        {
            Owner = owner;
            Project = owner.Project;
        }

        /// <summary>
        /// Create a new Block if bool is ture. Else, its is data for existing block.
        /// If create, an ID is created and a start input is created.
        /// Optional custom data are created by call to Init()
        /// </summary>
        protected override void Create(bool isNew)
        {
            // The type entry is written even when the data already holds one, so a loaded block's
            // stored type is overwritten with this instance's Type.
            Data.GetOrCreate(Block.BLOCK_TYPE_KEY, Type).Value = Type;
            
            ID = Data.GetOrCreate(Block.ID_KEY, -1);
            Name = Data.GetOrCreate("n", "Name", string.Empty);
            PositionData = Data.GetOrCreate(Block.POS_KEY, "EditorPosition", Vector2.zero.Serialize2());
            _inputsData = Data.GetOrCreateList("i", "Inputs");
            _outputsData = Data.GetOrCreateList("o", "Outputs");
            Parameters = Data.GetOrCreateDictionary("p", "Parameters");
            Parameters.DontSerializeDefaultValues = true;
            _isNew = isNew;
            Init(Parameters);

            _isNew = false;

            // Connectors are seeded only for new blocks; loaded blocks already have theirs in the
            // input and output lists. InitConnectors runs before the binds exist, so anything it
            // adds goes into _inputsData and _outputsData, and Inputs and Outputs stay empty until
            // the binds below are built.
            if (isNew)
            {
                InitConnectors();
            }

            // Each bind pairs a serialized list with its observable list. The first converter
            // wraps a data entry in a BlockConnector of the matching direction, and the second
            // returns a connector's dictionary for storage.
            _inputsBind = new ListDataConverterBind<BlockConnector>(_inputsData, Inputs);
            _inputsBind.SetConverters((AbstractData d) => new BlockConnector(this, EBlockConnectorType.Input, d), (BlockConnector c) => c.Data);

            _outputsBind = new ListDataConverterBind<BlockConnector>(_outputsData, Outputs);
            _outputsBind.SetConverters((AbstractData d) => new BlockConnector(this, EBlockConnectorType.Output, d), (BlockConnector c) => c.Data);

            Note = Data.GetOrCreate("cn", "Note", string.Empty);
            SearchNotConnectedSuggestions = Data.GetOrCreate("sg", true);
        }

        /// <summary>
        /// Releases both connector binds, then calls the OnDestroy hook. The binds only exist once
        /// Create has run.
        /// </summary>
        public void Destroy()
        {
            _inputsBind.Destroy();
            _outputsBind.Destroy();

            OnDestroy();
        }

        protected virtual void OnDestroy()
        {

        }

        public virtual void OnPaste()
        {
            RefsCollector.ApplyOnCopyOnTextModels(this, Project);
        }

        /// <summary>
        /// Create a default block connector
        /// </summary>
        public BlockConnector CreateConnector(EBlockConnectorType type)
        {
            // The new ID is one more than the highest "i" value in the serialized list for that
            // direction, so IDs stay unique even when deletions leave gaps. Existing IDs 0, 1 and
            // 3 give 4, and an empty list gives 0. Only connectors already in the list are
            // counted, so two connectors created before either is added get the same ID.
            BlockConnector connector = new BlockConnector(this, type);
            int maxId = -1;
            foreach (DictionaryData id in GetConnectorListData(type))
            {
                int connectorId = id.GetInt("i");
                if (connectorId > maxId)
                    maxId = connectorId;
            }
            connector.ID.Value = maxId + 1;
            return connector;
        }

        /// <summary>
        /// Add a connector to this block.
        /// </summary>
        /// <param name="type">Input or Output connector</param>
        public void AddConnector(EBlockConnectorType type, int index = -1)
        {
            // Only the serialized list is changed here; Inputs or Outputs receive the connector
            // through their bind. A negative index appends, and any other value inserts at that
            // position.
            ListData data = GetConnectorListData(type);
            DictionaryData connData = CreateConnector(type).Data;
            if (index < 0)
                data.Add(connData);
            else
                data.Insert(index, connData);
        }

        /// <summary>
        /// Remove a connector of this block by its reference
        /// </summary>
        public void RemoveConnector(BlockConnector connector)
        {
            // Links are collected first and removed in a second loop, so Owner.Links is never
            // changed while it is being enumerated. An input matches links that target this block
            // at that input ID; an output matches links that leave this block from that output ID.
            List<Link> toRemove = new List<Link>();
            if (connector.Type == EBlockConnectorType.Input)
            {
                foreach (Link link in Owner.Links)
                    if (link.TargetId.Value == ID.Value && link.InputId == connector.ID.Value)
                        toRemove.Add(link);
            }
            else
            {
                foreach (Link link in Owner.Links)
                    if (link.SourceId.Value == ID.Value && link.OutputId == connector.ID.Value)
                        toRemove.Add(link);
            }
            foreach (Link link in toRemove)
                Owner.Links.Remove(link);

            if (connector.Type == EBlockConnectorType.Input)
                Inputs.Remove(connector);
            else
                Outputs.Remove(connector);
        }

        /// <summary>
        /// Return the input or output ListData
        /// (not a copy but the reference of the ListData)
        /// </summary>
        /// <param name="type">input or output ?</param>
        private ListData GetConnectorListData(EBlockConnectorType type)
        {
            if (type == EBlockConnectorType.Input)
                return _inputsData;
            return _outputsData;
        }

        /// <summary>
        /// Can a block connector be deleted if of variable count and not used ?
        /// </summary>
        /// <param name="connector">The connector.</param>
        public virtual bool IsConnectorDeletable(BlockConnector connector)
        {
            return false;
        }

        /// <summary>
        /// Return the ID of the Input at given index in list.
        /// Return -1 if none at this index.
        /// </summary>
        /// <param name="index">The index in list.</param>
        public int GetInputID(int index)
        {
            if (!Inputs.IsValidIndex(index))
                return -1;
            return Inputs[index].ID.Value;
        }

        /// <summary>
        /// Return the ID of the Output at given index in list.
        /// Return -1 if none at this index.
        /// </summary>
        /// <param name="index">The index in list.</param>
        public int GetOutputID(int index)
        {
            if (!Outputs.IsValidIndex(index))
                return -1;
            return Outputs[index].ID.Value;
        }

        /// <summary>
        /// Return the index in the list of inputs regarding the given ID.
        /// </summary>
        /// <param name="id">The ID</param>
        public int GetInputIndex(int id)
        {
            return Inputs.IndexOf((c) => c.ID.Value == id);
        }

        /// <summary>
        /// Return the index in the list of outputs regarding the given ID.
        /// </summary>
        /// <param name="id">The ID</param>
        public int GetOutputIndex(int id)
        {
            return Outputs.IndexOf((c) => c.ID.Value == id);
        }

        /// <summary>
        /// Grows by appending connectors and shrinks by removing from the end, so the first
        /// connectors and their links are kept. Each removal also deletes the links on that
        /// connector: with 3 inputs and a target of 1, the last two inputs and their links go. The
        /// add loops end only because AddConnector's data change reaches Inputs and Outputs through
        /// the binds.
        /// </summary>
        public void ForceConnectorsCount(int targetInputCount, int targetOutputCount)
        {
            while (Inputs.Count < targetInputCount)
            {
                AddConnector(EBlockConnectorType.Input);
            }
            while (Inputs.Count > targetInputCount)
            {
                RemoveConnector(Inputs.GetLast());
            }

            while (Outputs.Count < targetOutputCount)
            {
                AddConnector(EBlockConnectorType.Output);
            }
            while (Outputs.Count > targetOutputCount)
            {
                RemoveConnector(Outputs.GetLast());
            }
        }

        public virtual bool CanBeConnected()
        {
            return true;
        }

        public string Log()
        {
            return "[Type:" + Type + ", ID:" + ID.Value + "]";
        }

        public string GetFullStringID()
        {
            return GetFullID().ToStringList('-');
        }

        /// <summary>
        /// Walks outward through each owner graph's BlockContainer until a graph has none, then
        /// reverses the list so the outermost block comes first. Block 7 inside block 3 of a
        /// top-level graph gives [3, 7], which GetFullStringID renders as "3-7". Every block on the
        /// chain must have an Owner.
        /// </summary>
        public List<int> GetFullID()
        {
            List<int> list = new List<int>();
            Block block = this;
            while (block != null)
            {
                list.Add(block.ID.Value);
                block = block.Owner.BlockContainer;
            }
            list.Reverse();
            return list;
        }

        public virtual Color GetColorToDisplay()
        {
            return Color;
        }

        public virtual string GetNameKey()
        {
            return "Block_" + Type;
        }

        /// <summary>
        /// Uses the first source available, in this order. A localization key comes first, with new
        /// lines stripped and the "Block_Unknown" entry used when the key is missing. Raw text
        /// comes next, then the stored Name. With the base GetNameKey and GetDisplayedNameInfo the
        /// key is "Block_" + Type, which is never empty, so the later branches only apply to
        /// overrides that clear it.
        /// </summary>
        public virtual string GetName()
        {
            DisplayedNameInfo info = GetDisplayedNameInfo(this);
            if (!string.IsNullOrEmpty(info.textKey))
            {
                return Loc.Get(Loc.HasKey(info.textKey) ? info.textKey : "Block_Unknown").RemoveNewLines();
            }
            else if (!string.IsNullOrEmpty(info.rawText))
            {
                return info.rawText;
            }
            else
            {
                return Name.Value;
            }
        }

        /// <summary>
        /// The type key is the class name without its Block suffix. Qa, Mcq and Url are upper-cased to
        /// match the registered types.
        /// </summary>
        public static string GetTypeKey<TBlock>() where TBlock : Block
        {
            // For a class named SceneBlock this yields Scene, which is returned unchanged because
            // only the three listed names are remapped.
            string type = typeof(TBlock).Name.RemoveSuffix("Block");
            if (type == "Qa")
                return "QA";
            if (type == "Mcq")
                return "MCQ";
            if (type == "Url")
                return "URL";
            return type;
        }

        public virtual void GetAdditionalData(DictionaryData addData) { }

        public virtual void ApplyAdditionalData(DictionaryData addData) { }

        public void SetDefaultConfig(int defaultConfig)
        {
            _defaultConfig = defaultConfig;
        }

        /// <summary>
        /// True outside reviewer mode. In reviewer mode it is true only for block types flagged
        /// editableInReviewer in their BlockInfo; the instance's EditableParamsInReviewer is not
        /// consulted.
        /// </summary>
        public bool CanBeEditedInGraph()
        {
            return BlockInfo.editableInReviewer || !VTSEngine.ReviewerMode;
        }

        /// <summary>
        /// A null block yields only the Block_SceneEnd_Target_None key and a clear color. For a
        /// real block the display color is set first, so an override of the instance
        /// GetDisplayedNameInfo can still replace it, along with the key or raw text.
        /// </summary>
        public static DisplayedNameInfo GetDisplayedNameInfo(Block block)
        {
            DisplayedNameInfo info = new DisplayedNameInfo();
            if (block == null)
            {
                info.textKey = "Block_SceneEnd_Target_None";
                return info;
            }

            info.color = block.GetColorToDisplay();
            block.GetDisplayedNameInfo(info);
            return info;
        }

        /// <summary>
        /// Stamps the collector with this block's type, path ID and reference, so every ref
        /// gathered below is attributed to the block. It clears those fields afterwards so later
        /// collection is not attributed to it. An exception in TryGetRefs or a subclass hook is
        /// logged and not rethrown, and the context is still cleared.
        /// </summary>
        public void GetRefs(RefsCollector refs)
        {
            refs.location = EDataLocation.Block;
            refs.blockType = Type;
            refs.blockID = new BlockID(this);
            refs.block = this;

            try
            {
                TryGetRefs(refs);
            }
            catch (Exception e)
            {
                Debug.LogError("Error during block refs collection: " + e);
            }

            refs.blockType = null;
            refs.blockID = null;
            refs.block = null;
        }

        /// <summary>
        /// Name and Note are always collected. Character and voice-over refs are gathered only when
        /// the collector asks for characters and the block implements the matching interface.
        /// OnGetRefs runs last.
        /// </summary>
        private void TryGetRefs(RefsCollector refs)
        {
            refs.AddNotLocalizedText(Name, false);
            refs.AddNotLocalizedText(Note, false);

            if (refs.searchCharacters)
            {
                if (this is ICharacterBlock characterBlock)
                {
                    List<StringData> characterIds = new List<StringData>();
                    characterBlock.GetCharactersID(characterIds);
                    foreach (StringData characterData in characterIds)
                    {
                        refs.AddCharacterRef(characterData);
                    }
                }
                if (this is IVoiceOverBlock voiceOverBlock)
                {
                    voiceOverBlock.GetVoiceOverID(refs);
                }
            }

            OnGetRefs(refs);
        }

        protected virtual void OnGetRefs(RefsCollector refs) { }

        public virtual void GetDisplayedNameInfo(DisplayedNameInfo info)
        {
            info.textKey = GetNameKey();
        }

        /// <summary>
        /// The search starts at the block that contains this one, not at this block, and moves
        /// outward. The first SceneBlock found supplies its Scene. Returns null for a block in a
        /// top-level graph, or when no enclosing block is a SceneBlock.
        /// </summary>
        public Scene GetContainerScene()
        {
            Block block = Owner.BlockContainer;
            while (block != null)
            {
                if (block is SceneBlock sceneB)
                    return sceneB.Scene;
                if (block.Owner == null || block.Owner.BlockContainer == null)
                    break;
                block = block.Owner.BlockContainer;
            }
            return null;
        }

        /// <summary>
        /// The five listed categories get "selectable03_" plus their main style key; for example,
        /// Transition gives "selectable03_transition_block". Every other category gets "white".
        /// </summary>
        public string GetSelectableStyleKey()
        {
            switch (BlockInfo.category)
            {
                case EBlockCategory.Scene:
                case EBlockCategory.Scenario:
                case EBlockCategory.Transition:
                case EBlockCategory.Interaction:
                case EBlockCategory.Utils:
                    return "selectable03_" + GetMainStyleKey();
            }
            return "white";
        }

        public string GetMainStyleKey()
        {
            switch (BlockInfo.category)
            {
                case EBlockCategory.Scene:
                    return "scene";
                case EBlockCategory.Scenario:
                    return "scenario";
                case EBlockCategory.Transition:
                    return "transition_block";
                case EBlockCategory.Interaction:
                    return "interaction_block";
                case EBlockCategory.Utils:
                    return "utils_block";
                default:
                    return "main";
            }
        }

        public void CheckScoreList(ListData scoreData)
        {
            ScoreData.CheckScoreList(scoreData, Project);
        }

        /// <summary>
        /// Each setter reads the current position and writes a whole new vector, so the other axis
        /// is kept through one string round trip.
        /// </summary>
        public void SetPosition2DX(float x)
        {
            Position2D = new Vector2(x, Position2D.y);
        }

        public void SetPosition2DY(float y)
        {
            Position2D = new Vector2(Position2D.x, y);
        }
    }

    /// <summary>
    /// Filled by GetDisplayedNameInfo. GetName reads textKey first, then rawText. The color stays
    /// clear unless a non-null block sets it.
    /// </summary>
    public class DisplayedNameInfo
    {
        public string rawText;
        public string textKey;
        public FontStyles fontStyle;
        public Color color = Color.clear;
    }
}
