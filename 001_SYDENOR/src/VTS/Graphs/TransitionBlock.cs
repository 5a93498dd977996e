using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
	/// <summary>
	/// Abstract base whose subclasses always get exactly one input and one output, because
	/// InitConnectors is sealed here.
	/// </summary>
	public abstract class TransitionBlock : Block
	{
		public TransitionBlock(string type) : base(type)
		{
		}

		protected sealed override void InitConnectors()
		{
			AddConnector(EBlockConnectorType.Input, -1);
			AddConnector(EBlockConnectorType.Output, -1);
		}
	}
}
