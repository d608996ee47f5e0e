/*
 * Ends the username column of a chat message and moves the layout cursor to the message-text
 * column. It uses positions recorded in its paired ElChatMsgStart.
 */
using NntpApp.util.layout;
using NntpApp.util;

namespace NntpApp.nntp.chat {
    /// <summary>
    /// Act as a vertical spacer between username and msg text.
    /// </summary>
    public class ElChatMsgMiddle : Element {

        private ElChatMsgStart start;

        public ElChatMsgMiddle(ElChatMsgStart start) {
            this.start = start;
            ToTextStr = "] ";
        }

        public override void Layout(LayoutContext ctx) {

            if (ctx.CurX > ctx.Left) {
                ctx.NextLine();
            }

            // Saves the username column's bottom on start before the cursor jumps back up.
            start.bottom = ctx.CurY;

            ctx.CurX = ctx.Right + 10;
            // Text starts at the username's top, with margins 5 pixels right of the separator and
            // 10 pixels inside the saved right edge.
            ctx.CurY = start.topStart;
            ctx.Left = start.seperator + 5;
            ctx.Right = start.oldRight - 10;
        }
    }
}
