/*
 * Interface with a single callback that takes one flag for each of the two extra mouse buttons.
 */
namespace NntpApp.nntp
{
    public interface MouseXButtonListener
    {
        void OnMouseXButton(bool isX1, bool isX2);
    }
}
