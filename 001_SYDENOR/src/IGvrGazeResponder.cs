/*
 * Three callbacks: the gaze enters, leaves, or triggers on the implementer.
 */
namespace SYDENOR
{
    public interface IGvrGazeResponder
    {
        void OnGazeEnter();
        void OnGazeExit();
        void OnGazeTrigger();
    }
}
