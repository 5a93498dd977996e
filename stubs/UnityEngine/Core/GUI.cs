// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUIStyle, GUIUtility, Event). Nothing is drawn.
namespace UnityEngine
{
    /// <summary>
    /// Kind of a GUI event.
    /// </summary>
    public enum EventType
    {
        Repaint = 7,
        Layout = 8
    }

    /// <summary>
    /// The GUI event being handled; outside OnGUI there is none, so current is a Layout event.
    /// </summary>
    public class Event
    {
        public static Event current { get; } = new Event();

        public EventType type { get; set; } = EventType.Layout;
    }

    /// <summary>
    /// Look of a GUI element in one state.
    /// </summary>
    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    /// <summary>
    /// Look of a GUI element.
    /// </summary>
    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
    }

    /// <summary>
    /// Immediate-mode GUI drawing; nothing is drawn.
    /// </summary>
    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    /// <summary>
    /// GUI helpers: the system clipboard, kept in memory here.
    /// </summary>
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
