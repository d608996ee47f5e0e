/*
 * Declares one method through which an implementing type reports an integer preferred width.
 */
namespace NntpApp.controls
{
    public interface PreferredWidthControl
    {
        int GetPreferredWidth();         
    }
}
