/*
 * A block graph whose state lives in a DictionaryData: a block list, a link list and editor view
 * settings. The two lists are mirrored into observable lists through converter binds that build
 * Blocks via the BlockFactory and Links from their data. Links refer to blocks by integer ID and
 * connector ID, so queries and edits scan Links and Blocks by ID. Graphs nest: a group block owns
 * an inner Graph whose Parent is the owner's graph, and the recursive helpers walk this tree.
 * Editing operations rewrite the link list so connections stay consistent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
	public class Graph
	{
		public DictionaryData Data { get; private set;}
		public ListData BlocksData { get; private set;}
		public ListData LinksData { get; private set;}
		public FloatData EditorScale { get; private set;}
		public StringData EditorScalerPosition { get; private set;}
		public StringData EditorBlocksRootPosition { get; private set;}

		public BlockFactory BlockFactory { get; private set; }
		public ObservableList<Block> Blocks { get; private set; }
		public ObservableList<Link> Links { get; private set; }

		public Graph Parent { get; private set; }
		public Block BlockContainer { get; private set; }

		public HashSet<int> LastDroppedBlocks  { get; set; }

		public static Color ErrorColor { get; private set; } = "AC67E0".HexaToColor();

		public static string[] CustomColors { get; private set;} = new string[] { "#FF6060", "#FFB460", "#F4E456", "#76DC76", "#60FFFF", "#60B4FF", "#6060FF", "#FF60FF", "#846954", "#9DA09F", "#FFFFFF" };

		public Color MainColor { get; set; } = Color.gray;

		/// <summary>
		/// Both sets are filled by UpdateConnectorIds with "blockID#connectorID" strings and stay
		/// null until the first call.
		/// </summary>
		public HashSet<string> OutputIds { get; private set; }
		public HashSet<string> InputIds { get; private set; }

		public Project Project { get; private set;}

		private ListDataConverterBind<Block> _blocksBind;
		private ListDataConverterBind<Link> _linksBind;

		public Graph(Project project, BlockFactory blockFactory, DictionaryData data = null)
		{
			Project = project;
			Init(blockFactory, data);
		}

		/// <summary>
		/// Can be called again to reload: it replaces Data and creates new observable lists and
		/// binds. Any references to the earlier Blocks or Links lists no longer follow the graph
		/// afterwards.
		/// </summary>
		public void Init(BlockFactory blockFactory, DictionaryData data = null)
		{
			BlockFactory = blockFactory;

			// With no data, an empty dictionary is used and every key below is created with its
			// default. With existing data, the stored values are kept.
			Data = data ?? new DictionaryData();
			BlocksData = Data.GetOrCreateList("b", "Blocks");
			LinksData = Data.GetOrCreateList("l", "Links");
			EditorScale = Data.GetOrCreate("s", "ViewScale", -1f);
			// Positions are stored as strings produced by Serialize2 with a ";" separator.
			EditorScalerPosition = Data.GetOrCreate("p", "ScalerPosition", Vector2.zero.Serialize2(";"));
			EditorBlocksRootPosition = Data.GetOrCreate("r", "BlocksRootPosition", Vector2.zero.Serialize2(";"));

			Blocks = new ObservableList<Block>();
			Links = new ObservableList<Link>();

			_blocksBind = new ListDataConverterBind<Block>(BlocksData, Blocks);
			// Blocks are built from their data by the factory, with this graph passed in, and
			// written back as their own Data.
			_blocksBind.SetConverters((AbstractData d) => BlockFactory.Create(this, d), (Block block) => block.Data);
			_linksBind = new ListDataConverterBind<Link>(LinksData, Links);
			_linksBind.SetConverters((AbstractData d) => new Link(d), (Link link) => link.Data);
		}

		public void SetContainer<B>(B blockContainer) where B : Block, IGroupBlock
		{
			// Only records the links: the container's Owner graph becomes Parent, which
			// IsAncestorOf and GetRoot then follow.
			Parent = blockContainer.Owner;
			BlockContainer = blockContainer;
		}

		public List<Link> GetAllLinks(int blockId)
		{
			return Links.FindAll((Link l) => l.IsLinkedTo(blockId));
		}

		public List<Link> GetInputLinks(int blockId, int inputId)
		{
			// Several links can end on the same input, so a list is returned.
			return Links.FindAll((Link l) => l.TargetId.Value == blockId && l.InputId == inputId);
		}

		public List<Link> GetOutputLinks(Block block)
		{
			return Links.FindAll((Link l) => l.SourceId.Value == block.ID.Value);
		}

		public Link GetOutputLink(Block block)
		{
			// Only the first output is considered; a block without outputs yields null.
			if (block.HasOutputs)
				return GetOutputLink(block.ID.Value, block.FirstOutputID);

			return null;
		}

		public Link GetOutputLink(int blockId, int outputId)
		{
			// Returns the first match; any further links from the same output are ignored.
			return Links.Find((Link l) => l.SourceId.Value == blockId && l.OutputId == outputId);
		}

		public List<Block> GetSources(int blockId, int inputId)
		{
			var links = GetInputLinks(blockId, inputId);
			// Source IDs are deduplicated, so a block linked twice into this input is returned
			// once.
			var sourceIDs = new HashSet<int>();

			foreach (var link in links)
				sourceIDs.Add(link.SourceId.Value);

			if (links.Count > 0)
				return Blocks.FindAll((Block b) => sourceIDs.Contains(b.ID.Value));

			return new List<Block>();
		}

		public Block GetTarget(int blockId, int outputId)
		{
			var link = GetOutputLink(blockId, outputId);
			if (link != null)
			{
				return Blocks.Find((Block b) => b.ID.Value == link.TargetId.Value);
			}

			return null;
		}

		public int GetMaxBlockId()
		{
			// Returns -1 for an empty graph, so the first added block gets ID 0.
			var max = -1;

			foreach (var block in Blocks)
			{
				if (block.ID.Value > max)
					max = block.ID.Value;
			}

			return max;
		}

		public TBlock AddBlock<TBlock>(Vector2 position) where TBlock : Block, new()
		{
			var block = BlockFactory.Create<TBlock>(this);
			FinalizeAddBlock(block, position);

			return block;
		}

		public TBlock AddBlock<TBlock>(Vector2 position, AbstractData blockData) where TBlock : Block
		{
			// The given data is handed to the factory as is. OnPaste runs only after the block has
			// its new position and ID.
			var block = BlockFactory.Create(this, blockData) as TBlock;
			FinalizeAddBlock(block, position);
			block.OnPaste();
			return block;
		}

		private void FinalizeAddBlock(Block block, Vector2 position)
		{
			block.Position2D = position;
			// New IDs are max+1 rather than the block count, so they stay unique after deletions.
			// For example, blocks 0, 1 and 5 give the next block ID 6.
			block.ID.Value = GetMaxBlockId() + 1;
			Blocks.Add(block);
		}

		public Link AddLink(Block source, Block target)
		{
			if (source.HasOutputs && target.HasInputs)
			{
				return AddLink(source, source.FirstOutputID, target, target.FirstInputID);
			}
			return null;
		}

		public Link AddLink(Block source, int outputID, Block target, int inputID)
		{
			return AddLink(source.ID.Value, outputID, target.ID.Value, inputID);
		}

		public Link AddLink(int sourceID, int outputID, int targetID, int inputID)
		{
			// New links use color index -1, the Link default. Nothing checks whether an identical
			// link already exists.
			var link = new Link(sourceID, outputID, targetID, inputID, -1);
			Links.Add(link);
			return link;
		}

		public bool IsAncestorOf(Graph graph)
		{
			// Walks up through Parent, and a graph is not its own ancestor. For root R holding
			// group graph G holding H, R.IsAncestorOf(H) is true via H.Parent = G and G.Parent =
			// R.
			return graph != null && (graph.Parent == this || IsAncestorOf(graph.Parent));
		}

		public Block GetBlock(int id)
		{
			return Blocks.Find((Block block) => block.ID.Value == id);
		}

		public List<Block> GetBlocksOnTheLeft (Block originBlock) {
			// Keeps only blocks whose x is below originX - 1, so the origin block itself is
			// excluded.
			float posX = originBlock.Position2D.x - 1;
			return Blocks.FindAll( block => block.Position2D.x < posX );
		}

		public List<Block> GetBlocksOnTheRight (Block originBlock) {
			// Uses the same originX - 1 threshold but with ">", so the origin block itself is
			// included.
			float posX = originBlock.Position2D.x - 1;
			return Blocks.FindAll( block => block.Position2D.x > posX );
		}

		public TBlock GetRootBlock<TBlock>() where TBlock : Block
		{
			// Searches this graph only, not nested graphs, and returns the first block of that
			// type or null.
			return Blocks.Find((Block b) => b is TBlock) as TBlock;
		}

		public List<TBlock> GetRootBlocks<TBlock>() where TBlock : Block
		{
			return Blocks.GetMatchingTypes<Block, TBlock>();
		}

		//Useful to get an inner block with the location paths,...
		public Block GetBlockInHierarchy(List<int> locationByBlockID)
		{
			// Each ID is looked up in the current container. Every ID except the last must name a
			// group block, whose inner graph becomes the next container. For example, [3, 7]
			// returns block 7 inside group block 3. A missing ID, a non-group block on the path,
			// or an empty list gives null.
			var container = this;
			for (var i = 0; i < locationByBlockID.Count; i++)
			{
				var block = container.GetBlock(locationByBlockID[i]);
				if (block == null)
					break;

				if (i == locationByBlockID.Count - 1)
					return block;

				var blockGroup = block as IGroupBlock;
				if (blockGroup == null)
					break;

				container = blockGroup.Graph;
			}
			return null;
		}

		public List<Block> GetBlocksRecursively()
		{
			var subBlocks = new List<Block>();
			GetBlocksRecursively(subBlocks);	
			return subBlocks;
		}

		/// <summary>
		/// Works in pre-order, adding each block before the contents of its inner graph. The list
		/// is appended to, not cleared.
		/// </summary>
		public void GetBlocksRecursively(List<Block> listToFill)
		{
			foreach (var block in Blocks)
			{
				listToFill.Add(block);

				//This is a container block, get recursively
				if (block is IGroupBlock groupBlock)
					groupBlock.Graph.GetBlocksRecursively(listToFill);
			}
		}

		public List<TBlock> GetBlocksRecursively<TBlock>() where TBlock : Block
		{
			return GetBlocksRecursively().GetMatchingTypes<Block, TBlock>();
		}

		public void GetGraphsRecursively (List<Graph> listToFill)
		{
			// Adds this graph first, then the nested graphs depth-first.
			listToFill.Add(this);

			foreach (var block in Blocks)
			{
				//This is a block group
				if (block is IGroupBlock groupBlock)
					groupBlock.Graph.GetGraphsRecursively(listToFill);
			}
		}


		public Block GetNextBlock(Block block)
		{
			if (!block.HasOutputs)
				return null;

			var link = GetOutputLink(block.ID.Value, block.FirstOutputID);
			if (link != null)
				return GetBlock(link.TargetId.Value);
			return null;
		}

		public void ResetIds()
		{
			// Renumbers blocks 0..n-1 in list order, then remaps both ends of each link through
			// the old-to-new map. For example, IDs 2 and 5 become 0 and 1, and a link 5→2 becomes
			// 1→0. Link ends whose ID is not in Blocks keep their value.
			var idCorrespondances = new Dictionary<int, int>();

			var index = 0;
			foreach (var block in Blocks)
			{
				idCorrespondances[block.ID.Value] = index;
				block.ID.Value = index;
				index += 1;
			}

			foreach (var link in Links)
			{
				// index is reused here as the out variable, since the numbering loop is finished
				// with it.
				if (idCorrespondances.TryGetValue(link.SourceId.Value, out index))
					link.SourceId.Value = index;
				if (idCorrespondances.TryGetValue(link.TargetId.Value, out index))
					link.TargetId.Value = index;
			}
		}

		public void UpdateConnectorIds()
		{
			// Rebuilds both sets from scratch, so callers can test whether a connector is linked
			// by looking up its GetLinkEndID key.
			if (OutputIds == null)
			{
				OutputIds = new HashSet<string>();
				InputIds = new HashSet<string>();
			}
			else
			{
				OutputIds.Clear();
				InputIds.Clear();
			}

			foreach (var link in Links)
			{
				OutputIds.Add(GetLinkEndID(link.SourceId.Value, link.OutputId));
				InputIds.Add(GetLinkEndID(link.TargetId.Value, link.InputId));
			}
		}

		public string GetLinkEndID(int blockID, int connectorID)
		{
			// For example, block 4 with connector 2 gives "4#2".
			return blockID + "#" + connectorID;
		}

		public void ClearConnectorsInfo()
		{
			OutputIds?.Clear();
			InputIds?.Clear();
		}

		public void RemoveBlock(Block block)
		{
			// Links touching the block are removed first, so none is left pointing at a missing
			// block.
			var links = GetAllLinks(block.ID.Value);
			foreach (var link in links)
				Links.Remove(link);
			Blocks.Remove(block);
		}

		/// <summary>
		/// Bridges the gap left by the block: each source feeding its first input is linked to what
		/// its first output fed, keeping that input link's color. For example, A→X→B becomes A→B.
		/// Only first connectors are used. Nothing is reconnected when the output loops back to the
		/// block itself, and a source equal to the block is skipped.
		/// </summary>
		public void DeleteBlockAndReconnect(Block block)
		{	
			var linksToCreate = new List<Link>();

			var blockId = block.ID.Value;
			var inputLinks = block.HasInputs ? GetInputLinks(blockId, block.FirstInputID) : new List<Link>();
			var outputLink = block.HasOutputs ? GetOutputLink(blockId, block.FirstOutputID) : null;

			if (inputLinks.Count > 0 && outputLink != null && outputLink.TargetId.Value != blockId)
			{
				//We reconnect the blocks
				foreach (var inputLink in inputLinks)
				{
					if (inputLink.SourceId.Value != blockId)
						linksToCreate.Add(new Link(inputLink.SourceId.Value, inputLink.OutputId, outputLink.TargetId.Value, outputLink.InputId, inputLink.Color));
				}	
			}
			
			// The reconnect links were computed from the unchanged graph; they are added only
			// after the old links and the block are gone.
			var links = GetAllLinks(block.ID.Value);
			foreach (var link in links)
				Links.Remove(link);
			Blocks.Remove(block);

			foreach (var link in linksToCreate)
				Links.Add(link);
		}

		public void AddHorizontalSpaceAfter(Block block, float space)
		{
			var posX = block.Position2D.x + 100; //100 is the size of a block, so we move the blocks not under this block
			foreach (var b in Blocks)
			{
				if (b.Position2D.x > posX)
				{
					b.Position2D += new Vector2(space, 0);
				}
			}
		}

		public void AddVerticalSpaceUnder(Block block, float space)
		{
			// Blocks whose y is more than 40 below the given block are shifted down by the given
			// space.
			var posY = block.Position2D.y - 40; //40 is the margin of a block
			foreach (var b in Blocks)
			{
				if (b.Position2D.y < posY)
				{
					b.Position2D -= new Vector2(0, space);
				}
			}
		}

		/// <summary>
		/// Returns the horizontal distance to the block linked from the first output. It is 0 when
		/// there is no such block or it lies at or left of this one. For example, x 100 with the
		/// next block at 350 gives 250.
		/// </summary>
		public float GetSpaceToNextBlock(Block block)
		{
			var nextBlock = GetNextBlock(block);
			if (nextBlock == null)
				return 0;

			var nextBlockPosX = nextBlock.Position2D.x;
			var inBlockPosX = block.Position2D.x;
			if (nextBlockPosX <= inBlockPosX)
				return 0;

			return nextBlockPosX - inBlockPosX;
		}

		public void SwapBlocks(Block block1, Block block2)
		{
			// Does nothing unless both blocks can be connected and have the same presence and
			// count of inputs and outputs. This guarantees every connector index on one block has
			// a counterpart on the other.
			if (block1 == null || block2 == null || !block1.CanBeConnected() || !block2.CanBeConnected() ||
					block1.HasInputs != block2.HasInputs || block1.HasOutputs != block2.HasOutputs ||
					(block1.HasInputs && block1.Inputs.Count != block2.Inputs.Count) ||
					(block1.HasOutputs && block1.Outputs.Count != block2.Outputs.Count))
				return;

			//swap positions
			var tempPos = block1.Position2D;
			block1.Position2D = block2.Position2D;
			block2.Position2D = tempPos;

			//compute neighbours
			var blockID1 = block1.ID.Value;
			var blockID2 = block2.ID.Value;
			// Each link touching either block is rewritten by connector index. For example, a link
			// from block1's output index 1 becomes one from block2's output index 1. A link
			// between the two blocks gets both of its ends swapped.
			var linksToSwap = Links.FindAll((link) => link.IsLinkedTo(blockID1) || link.IsLinkedTo(blockID2));
			var linksToAdd = new List<Link>();
			foreach (var link in linksToSwap)
			{
				// Clones are edited so the original links stay untouched until they are removed
				// below.
				var newLink = link.Clone();
				if (link.SourceId.Value == blockID1)
				{
					newLink.SourceId.Value = blockID2;
					newLink.OutputId = block2.GetOutputID(block1.GetOutputIndex(link.OutputId));
				}
				else if (link.SourceId.Value == blockID2)
				{
					newLink.SourceId.Value = blockID1;
					newLink.OutputId = block1.GetOutputID(block2.GetOutputIndex(link.OutputId));
				}

				if (link.TargetId.Value == blockID1)
				{
					newLink.TargetId.Value = blockID2;
					newLink.InputId = block2.GetInputID(block1.GetInputIndex(link.InputId));
				}
				else if (link.TargetId.Value == blockID2)
				{
					newLink.TargetId.Value = blockID1;
					newLink.InputId = block1.GetInputID(block2.GetInputIndex(link.InputId));
				}

				linksToAdd.Add(newLink);
			}

			//delete old links
			foreach (var linkToSwap in linksToSwap)
				Links.Remove(linkToSwap);

			//add new links
			foreach (var link in linksToAdd)
				Links.Add(link);
		}

		public void InsertBlockOnLink(Block block, Link link)
		{
			// Splits the link into source→block and block→target using the block's first
			// connectors. The block needs its ID already set. The new links get the default color,
			// not the old link's color.
			if (block == null || link == null || !block.HasInputs || !block.HasOutputs)
				return;

			AddLink(link.SourceId.Value, link.OutputId, block.ID.Value, block.FirstInputID);
			AddLink(block.ID.Value, block.FirstOutputID, link.TargetId.Value, link.InputId);
			Links.Remove(link);
		}

		public Graph GetRoot()
		{
			var root = this;
			while (root.Parent != null)
				root = root.Parent;
			return root;
		}		

		public bool IsSceneGraph()
		{
			// Compares factory instances: only a graph built with the engine's scene block factory
			// counts.
			return BlockFactory == PersistentSingleton<VTSEngine>.Instance.SceneBlocksFactory;
		}
	}
}
