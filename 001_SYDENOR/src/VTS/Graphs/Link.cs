/*
 * A connection from an output connector of a source block to an input connector of a target block.
 * It is backed by a DictionaryData so it serialises with the graph's link list. The block IDs,
 * connector IDs and a color index are stored under short keys and exposed either as data objects
 * or as int properties.
 */
namespace SYDENOR.VTS.Graphs
{
	public class Link
	{
		public IntData _outputID;
		public IntData _inputID;

		public const int DEFAULT_COLOR = -1;

		public DictionaryData Data { get; private set; }
		public IntData SourceId { get; private set;}
		public int OutputId { get { return _outputID.Value; } set { _outputID.Value = value; } }
		public IntData TargetId { get; private set;}
		public int InputId { get { return _inputID.Value; } set { _inputID.Value = value; } }
		public IntData ColorIndex { get; private set;}
		public int Color { get { return ColorIndex.Value; } } 

		public const string SOURCE_ID_KEY = "s";
		public const string TARGET_ID_KEY = "t";

		public Link(int sourceId, int outputId, int targetId, int inputId) : this(sourceId, outputId, targetId, inputId, DEFAULT_COLOR)
		{
		}

		public Link(int sourceId, int outputId, int targetId, int inputId, int colorIndex) : this(null)
		{
			SourceId.Value = sourceId;
			OutputId = outputId;
			TargetId.Value = targetId;
			InputId = inputId;
			ColorIndex.Value = colorIndex;
		}
		/// <summary>
		/// The two constructors that take ids pass null and fill the fields in afterwards.
		/// </summary>
		public Link(AbstractData data = null)
		{
			// Passed data is cast, not copied, so a Link built from graph data edits that data
			// directly. A non-dictionary argument makes the cast throw.
			Data = data != null ? (DictionaryData)data : new DictionaryData();
			Data.DontSerializeDefaultValues = true;
			SourceId = Data.GetOrCreate(SOURCE_ID_KEY, "SourceID", -1);
			_outputID = Data.GetOrCreate("o", "OutputID", 0);
			TargetId = Data.GetOrCreate(TARGET_ID_KEY, "TargetID", -1);
			_inputID = Data.GetOrCreate("i", "InputID", 0);
			ColorIndex = Data.GetOrCreate("c", Link.DEFAULT_COLOR);
		}

		public bool IsLinkedTo(Block block)
		{
			return IsLinkedTo(block.ID.Value);
		}

		public bool IsLinkedTo(int blockID)
		{
			// Only block IDs are compared, not connector IDs; a link from a block to itself also
			// matches.
			return SourceId.Value == blockID || TargetId.Value == blockID;
		}

		public Link Clone()
		{
			// Creates a new Link with its own fresh DictionaryData holding the same values, so
			// editing the clone leaves this link's data unchanged. SwapBlocks relies on this.
			return new Link(SourceId.Value, OutputId, TargetId.Value, InputId, Color);
		}

		public override string ToString()
		{
			return Data.Serialize(false);
		}
	}
}
