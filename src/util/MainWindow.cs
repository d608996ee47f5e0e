/*
 * Interface through which other code reaches the main window's form, control and icon, handles
 * tray minimizing and focus checks, and retitles or closes tabs identified by their content
 * Control.
 */
using System.Windows.Forms;
using System.Drawing;

namespace NntpApp.util
{
    public interface MainWindow
    {
        Control GetControl();
        bool IsMinimizedInTray { get; }
        void UndoMinimizeToTray();

        Icon GetIcon();
        Form GetForm();
        void SetTabTitle(Control tab, string title);
        void CloseTab(Control tab);
        void BringToFront();
        bool CheckContainsFocus();
    }
}
