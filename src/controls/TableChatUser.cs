/*
 * Generic Table specialised for ChatUser rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp.chat;

namespace NntpApp.controls
{
    public class TableChatUser : Table<ChatUser>
    {
        public TableChatUser()
            : base()
        {
        }
    }
}
