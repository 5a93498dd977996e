// Stand-in for the Unity engine: the interfaces of the UI layout system.
namespace UnityEngine.UI
{
    /// <summary>
    /// A component that tells the layout its minimum, preferred and flexible sizes.
    /// </summary>
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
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
    /// A layout controller that places the children of its rect.
    /// </summary>
    public interface ILayoutGroup : ILayoutController
    {
    }

    /// <summary>
    /// A layout controller that sizes its own rect.
    /// </summary>
    public interface ILayoutSelfController : ILayoutController
    {
    }

    /// <summary>
    /// A component that can take its rect out of its parent's layout.
    /// </summary>
    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }
}
