/*
 * Abstract base for entry blocks: it has a single output, no inputs and no parameters, is flagged
 * as a start block, and cannot be deleted.
 */
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
	public abstract class StartBlock : Block
	{
		public StartBlock(string type) : base(type)
		{
			HasInputs = false;
			IsStartBlock = true;
			HasParams = false;
			Deletable = false;
		}

		protected override void Init(DictionaryData parameters) { }

		protected override void InitConnectors()
		{
			AddConnector(EBlockConnectorType.Output, -1);
		}
	}
}
