/*
 * A Graph that also carries a settable Scenario reference; construction is otherwise the same as
 * for Graph.
 */
using UnityEngine;
namespace SYDENOR.VTS.Graphs
{
	public class ScenarioGraph : Graph
	{
		public Scenario Scenario { get; set; }

		public ScenarioGraph(Project project, BlockFactory blockFactory, DictionaryData data = null) : base(project, blockFactory, data)
		{
		}
	}
}
