/*
 * Horizontal and vertical alignment enums; in VAlignEnum, Center aliases Middle and TextBottom
 * aliases Bottom, so each pair compares equal.
 */
namespace NntpApp.util.layout
{
    #region HAlignEnum enum

    public enum HAlignEnum
    {
        Left,
        Center,
        Right
    }

    #endregion HAlignEnum enum
    
    #region VAlignEnum enum

    public enum VAlignEnum
    {
        Top,
        Middle,
        Bottom,
        Center = Middle,
        TextBottom = Bottom
    }

    #endregion VAlignEnum enum
    
}
