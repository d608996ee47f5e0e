/*
 * Chat link text that carries the username it stands for and turns dark red under the mouse.
 */
using System.Drawing;
using NntpApp.util.layout;

namespace NntpApp.nntp.chat {
    public class ElChatUsername : ElLink {

        public string Username;

        public ElChatUsername(Font font, string text, string username)
            : base(font, text) {
            ColorTextMouseOver = Color.DarkRed;
            this.Username = username;
        }
    }
}
