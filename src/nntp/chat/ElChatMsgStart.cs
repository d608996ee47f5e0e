using NntpApp.util.layout;

namespace NntpApp.nntp.chat {
    /// <summary>
    /// Starts a chat message on a new line: the username goes right-aligned into the column left
    /// of the separator at x = 120. ElChatMsgMiddle and ElChatMsgEnd read the values kept here.
    /// </summary>
    public class ElChatMsgStart : Element {

        public const int SeperatorX = 120;

        public int topStart;
        public int bottom;
        public int seperator;
        public int oldLeft;
        public int oldRight;

        public ElChatMsgStart() {
            ToTextStr = "[";
        }

        public override void Layout(LayoutContext ctx) {
            if (ctx.CurX > ctx.Left) {
                ctx.NextLine();
            }
            topStart = ctx.CurY;
            bottom = ctx.CurY;
            oldLeft = ctx.Left;
            oldRight = ctx.Right;
            seperator = SeperatorX;
            ctx.Right = seperator - 5;
        }
    }
}
