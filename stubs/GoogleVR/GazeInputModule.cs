// Stand-in for the Google VR SDK: the input module that turns the user's gaze into UI events.
using UnityEngine.EventSystems;

/// <summary>
/// Input module of gaze-driven players. The host sends no gaze, so the module only keeps the
/// pointer it reports to and whether it serves a real headset.
/// </summary>
public class GazeInputModule : BaseInputModule
{
    /// <summary>
    /// The pointer shown where the user gazes; one at a time, shared by every module.
    /// </summary>
    public static IGvrGazePointer GazePointer { get; set; }

    /// <summary>
    /// True when the gaze comes from a real headset, false when it is simulated on a flat screen.
    /// </summary>
    public bool ActualVR { get; set; }
}
