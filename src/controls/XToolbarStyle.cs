/*
 * Five distinct toolbar style values numbered 0 to 4 by implicit increments; all remaining names
 * are aliases that share those values.
 */
using System.Windows.Forms;

namespace NntpApp.controls
{
    #region Style enum

    public enum XToolbarStyle
    {
        ImageTop = 0,
        ImageLeft,
        ImageRight,
        Link,
        Config,
        Flat = ImageTop,
        ImageAfterText = ImageRight,
        IconText = Config,
        LINK = Link,
        TEXT = Link,
        TEXT_COLOR = Link
    }

    #endregion Style enum
    
}
