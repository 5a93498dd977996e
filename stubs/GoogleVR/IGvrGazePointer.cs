// Stand-in for the Google VR SDK: the interface of a pointer that shows where the user gazes.
using UnityEngine;

/// <summary>
/// A pointer driven by the gaze input module: told when gaze is switched on or off, when it enters,
/// stays on or leaves an object, and when the trigger is pressed and released.
/// </summary>
public interface IGvrGazePointer
{
    void OnGazeEnabled();

    void OnGazeDisabled();

    void OnGazeStart(Camera camera, GameObject targetObject, Vector3 intersectionPosition, bool isInteractive);

    void OnGazeStay(Camera camera, GameObject targetObject, Vector3 intersectionPosition, bool isInteractive);

    void OnGazeExit(Camera camera, GameObject targetObject);

    void OnGazeTriggerStart(Camera camera);

    void OnGazeTriggerEnd(Camera camera);

    void GetPointerRadius(out float innerRadius, out float outerRadius);
}
