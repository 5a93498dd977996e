/*
 * A block with one input and two outputs. It stores an integer target under key "n", defaulting to
 * 1, and a string under key "v" that is scanned as an expression when references are collected.
 */
using UnityEngine;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
	public class CounterBlock : Block
	{
		public IntData Target { get; private set; }
		public StringData VariableTarget { get; private set; }

		public CounterBlock() : base("Counter")
		{
		}

		protected override void Init(DictionaryData parameters)
		{
			Target = parameters.GetOrCreate("n", "Target", 1);
			VariableTarget = parameters.GetOrCreate("v", string.Empty);
		}

		protected override void InitConnectors()
		{
			AddConnector(EBlockConnectorType.Input, -1);
			AddConnector(EBlockConnectorType.Output, -1);
			AddConnector(EBlockConnectorType.Output, -1);
		}

		protected override void OnGetRefs(RefsCollector refs)
		{
			base.OnGetRefs(refs);

			//Called to register potential used variables
			refs.SearchVariableRefsInExpression(VariableTarget, null);
		}
	}

	public class CounterBlockInfo : BlockInfoContainer<CounterBlock, PlayerCounterBlock>
	{
	}
}
