/*
 * Abstract base that adds a UseStats flag stored under parameter key "stat", true by default; it
 * defines no connectors itself.
 */
namespace SYDENOR.VTS.Graphs
{
	public abstract class StatsBlock : Block
	{
		public BoolData UseStats { get; private set; }

		public StatsBlock(string type) : base(type) { }

		protected override void Init(DictionaryData parameters)
		{
			UseStats = parameters.GetOrCreate("stat", true);
		}
	}
}
