/*
 * Three input modes; Mouse is zero and so the default value.
 */
namespace SYDENOR
{
    public enum EInput { Mouse, Gaze, Controller }
}
