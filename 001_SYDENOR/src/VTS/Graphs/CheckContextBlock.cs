/*
 * A block with one input and one output that holds a list of context strings, bound to the list
 * stored under key "ck" of its data.
 */
using UnityEngine;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
	public class CheckContextBlock : Block
	{
		public ObservableList<StringData> Contexts  { get; private set; } = new ObservableList<StringData>();

		public CheckContextBlock() : base("CheckContext")
		{
		}

		protected override void Init(DictionaryData parameters)
		{
			// The list is taken from the block's Data, not from the parameters argument. Both
			// converters only cast, so the same StringData objects appear in the data list and in
			// Contexts.
			var listBind = new ListDataConverterBind<StringData>(Data.GetOrCreateList("ck", "Contexts"), Contexts);
			listBind.SetConverters((AbstractData data) => (StringData)data, (StringData data) => data);
		}

		protected sealed override void InitConnectors()
		{
			AddConnector(EBlockConnectorType.Input, -1);
			AddConnector(EBlockConnectorType.Output, -1);
		}
	}

	public class CheckContextBlockInfo : BlockInfoContainer<CheckContextBlock, PlayerCheckContextBlock>
	{
	}
}
