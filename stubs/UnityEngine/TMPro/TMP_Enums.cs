// Stand-in for TextMeshPro (Unity package): the text style and layout enums.
namespace TMPro
{
    /// <summary>
    /// Styles that can be combined.
    /// </summary>
    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    /// <summary>
    /// Weights by their usual numbers.
    /// </summary>
    public enum FontWeight
    {
        Light = 300,
        Regular = 400
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    public enum TextOverflowModes
    {
        Overflow = 0
    }
}
