using System.Windows.Forms;

namespace NntpApp.controls
{
    #region Style enum

    /// <summary>
    /// Image and text placement choices for toolbar items.
    /// </summary>
    public enum XToolbarStyle
    {
        ImageTop = 0,
        ImageLeft,
        ImageRight,
        Link,
        Config
    }

    #endregion Style enum
    
}
