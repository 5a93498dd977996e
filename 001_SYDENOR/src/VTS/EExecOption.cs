/*
 * Option flags with implicit values 0 to 23 in listing order; adding or removing a member in the
 * middle renumbers every later one, so integers saved earlier would then map to other members.
 */
namespace SYDENOR.VTS
{
    public enum EExecOption
    {
        VerboseWebRequests,
        FastWebRequestsTimeout,
        ShowSamlConnectionButton,
        DoNotUseCustomCatalog,
	    UseNotReleasedCatalog,
        NotSfUser,
	    FakeWatermark,
        Beta,
	    IgnoreAppFlags,
	    UseAppStats,
        ForceTipAutoDisplay,
        BypassWebErrors,
        IgnoreCatalogCheckall,
        StayInInitializationScene,
        ForceRedoMajorUpdates,
	    AllowTrialProjectCreation,
	    ShortTrialPreviewTimeLimit,
	    ForceDownloadProfileImage,
        FullResolutionScreenshots,
        UseSaveGameStateInEditor,
        HideNotReleasedBlocks,
        LogTraces,
        LogDataCommands,
        LogDailyCodes
    }
}
