/*
 * Declares nine enumerations covering platforms, proxy modes, scene transitions, scenery kinds,
 * skill display, suggestion severity, build targets, transition states and app kinds; none sets
 * explicit values, so each member's integer is its position from zero.
 */
namespace SYDENOR.VTS
{
    /// <summary>
    /// Editor is 0 and Universal is 5; inserting or reordering members shifts the integers of every
    /// later member.
    /// </summary>
    public enum EProjectPlatform
    {
        Editor,
        Reviewer,
        Standalone,
        IOS,
        Android,
        Universal,
    }

    public enum EProxyMode
    {
        None,
        Default,
        Custom,
        Pac,
        System
    }

    public enum ESceneTransitionType
    {
        None,
        Fade,
        Cut,
    }

    public enum ESceneryType
    {
        Scenery2D,
        Scenery360,
        Scenery360VR,
        Scenery3D,
    }

    public enum ESkillDisplayMode
    {
        Star,
        ProgressBar,
    }

    public enum ESuggestionType
    {
        Suggestion,
        Warning,
        Error,
    }

    /// <summary>
    /// VTSWinMac is 0 and WebScorm12 is 8.
    /// </summary>
    public enum ETargetPlatform { VTSWinMac, VTSiOS, VTSAndroid, VTSUniversalPlatform, Windows, Mac, Web, WebScorm2004, WebScorm12 }

    public enum ETransitionStatus
    {
        Clear,
        Fading,
        Filled,
        Loading,
        LoadingFinished
    }

    public enum EVTSApp
    {
        /// <summary>
        /// NONE is 0, the value an unassigned field of this type holds.
        /// </summary>
        NONE,
        DedicatedPlayer,
        PlayerMulti,
        Editor
    }
}
