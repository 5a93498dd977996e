// Stand-in for the Unity engine: the interfaces of the UI layout system.
namespace UnityEngine.UI
{
    /// <summary>
    /// A component that tells the layout its sizes.
    /// </summary>
    public interface ILayoutElement
    {
        float preferredWidth { get; }
    }

    /// <summary>
    /// A component that sets rect sizes or positions when the layout is rebuilt.
    /// </summary>
    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    /// <summary>
    /// A layout controller that sizes its own rect.
    /// </summary>
    public interface ILayoutSelfController : ILayoutController
    {
    }
}
