using System;
using NntpApp.util.layout;

namespace NntpApp.nntp.chat {
    /// <summary>
    /// Ends a chat message below both its username and its text, and restores the margins.
    /// </summary>
    public class ElChatMsgEnd : Element {

        private ElChatMsgStart start;

        public ElChatMsgEnd(ElChatMsgStart start) {
            this.start = start;
            ToTextStr = "\r\n";
        }

        public override void Layout(LayoutContext ctx) {
            if (ctx.CurX > ctx.Left) {
                ctx.NextLine();
            }
            ctx.CurY = Math.Max(ctx.CurY, start.bottom);
            ctx.Left = start.oldLeft;
            ctx.Right = start.oldRight;
            ctx.CurX = ctx.Left;
        }
    }
}
