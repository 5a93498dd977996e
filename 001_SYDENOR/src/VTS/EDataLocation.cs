/*
 * Locations grouped into project pages, then scenario pages, then Block; None comes last, so zero
 * means Project_MainPage, not None.
 */
namespace SYDENOR.VTS
{
    public enum EDataLocation
    {
        Project_MainPage,
        Project_Options,
        Project_Casting,
        Project_Media,
        Project_Content,
        Project_Badges,
        Project_Evals,
        Project_Generation,
        Project_ProjectScenery,

        Scenario_MainPage,
        Scenario_Inventory,
        Scenario_Evaluation,
        Scenario_VariableTests,

        Block,
        None
    }
}
