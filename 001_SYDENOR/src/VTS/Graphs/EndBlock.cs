/*
 * Abstract base for terminal blocks: it has a single input, no outputs and no parameters, is
 * flagged as an end block, and cannot be deleted.
 */
namespace SYDENOR.VTS.Graphs
{
	public abstract class EndBlock : Block
	{
		public EndBlock(string type) : base(type)
		{
			HasOutputs = false;
			IsEndBlock = true;
			HasParams = false;
			Deletable = false;
		}

		protected override void Init(DictionaryData parameters) { }

		protected override void InitConnectors()
		{
			AddConnector(EBlockConnectorType.Input, -1);
		}
	}
}
