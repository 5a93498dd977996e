// Stand-in for the RealisticEyeMovements asset's EyeAndHeadAnimator: holds the look target, mode and weights.
using UnityEngine;

/// <summary>
/// Moves a character's eyes and head towards a target, either staring at a face or glancing around an area.
/// </summary>
public class EyeAndHeadAnimator : MonoBehaviour
{
    private Component _faceController;
    private Transform _target;
    private bool _isLookingAtFace;
    private float _latency;
    private float _headWeight = 1f;
    private float _eyeWeight = 1f;

    /// <summary>
    /// Sets up the animator with the component that drives the face (eyelids follow the eyes through it).
    /// </summary>
    public void Init(Component faceController)
    {
        _faceController = faceController;
    }

    /// <summary>
    /// Stares at the face at the given target, turning after the given latency in seconds.
    /// </summary>
    public void LookAtFace(Transform target, float latency = 0.075f)
    {
        _target = target;
        _latency = latency;
        _isLookingAtFace = true;
    }

    /// <summary>
    /// Glances idly around the area of the given target.
    /// </summary>
    public void LookAtAreaAround(Transform target)
    {
        _target = target;
        _isLookingAtFace = false;
    }

    /// <summary>
    /// Sets how much the head follows the target, clamped to 0..1.
    /// </summary>
    public void ChangeHeadWeight(float weight)
    {
        _headWeight = Mathf.Clamp01(weight);
    }

    /// <summary>
    /// Sets how much the eyes follow the target, clamped to 0..1.
    /// </summary>
    public void ChangeEyeWeight(float weight)
    {
        _eyeWeight = Mathf.Clamp01(weight);
    }
}
