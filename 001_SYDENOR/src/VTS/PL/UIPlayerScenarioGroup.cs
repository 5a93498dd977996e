/*
 * Header item for a named scenario group; all behaviour comes from UINamedItem.
 */
namespace SYDENOR.VTS.PL
{
	public class UIPlayerScenarioGroup : UINamedItem<ScenarioGroup>
	{
	}
}
