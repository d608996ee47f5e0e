/*
 * Chat actions for the Windows user interface: sending public and private messages, banning users,
 * granting chat admin rights, opening links and adding reply mentions to a text box. Before a
 * message is sent, the code checks that the chat server is connected and that a valid nickname is
 * set. It then hands the text to a SendMessageThread, which tries on a background thread, so the
 * caller returns at once. Ban and admin calls run on the calling thread, each through a new
 * RpcClient for the chat server. Errors are shown in message boxes or passed to ZalraDorUtil.Error
 * on the main window.
 */
using System;
using System.Windows.Forms;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.nntp.config;
using NntpApp.nntp;
using NntpApp.forms;
using System.Threading;

namespace NntpApp.nntp.chat
{
    public static class ChatUtilWindows
    {
        private static XResource resources = new XResource("Chat Util");

        /// <summary>
        /// Each instance starts its own worker thread from its constructor, so creating one is all
        /// it takes to send, and callers do not keep the instance.
        /// </summary>
        private class SendMessageThread
        {
            private string message;
            private bool isPrivate;
            private string toUser;

            public SendMessageThread (string message)
            {
                this.isPrivate = false;
                this.message = message;
                StartThread();
            }
            public SendMessageThread (string message, string toUser)
            {
                this.isPrivate = true;
                this.message = message;
                this.toUser = toUser;
                StartThread();
            }
            
            private void StartThread()
            {
                ThreadUtil.StartThread("SendChatMessage", new ThreadStart(Run));
            }
            
            /// <summary>
            /// Makes up to three attempts, two seconds apart. A success clears lastException and
            /// leaves the loop. A failure keeps only the first exception seen. If the recipient is
            /// offline or the sender is banned, retryAllowed is cleared and the loop stops at once,
            /// because a retry would get the same answer. When all attempts fail, the first
            /// exception is reported on the main window.
            /// </summary>
            private void Run()
            {
                Program.SetLanguage();
                Exception lastException = null;
                bool retryAllowed = true;
                for (int loop = 0; loop < 3; loop++)
                {
                    try
                    {
                        using (RpcClient client = new RpcClient (RpcClient.ServerType.Chat))
                        {
                            if (isPrivate) {
                                if (client.ChatSendPrivateMessage(message, toUser) == false)
                                {
                                    retryAllowed = false;
                                    throw new ChatException (ChatUtil.resources.GetString("err_user_offline"));
                                }
                            }
                            else
                            {
                                // A non-null status means the sender is banned, and its expiry and
                                // optional comment become the error text.
                                RpcClient.ChatBannedStatus status = client.ChatSendMessage(message);
                                if (status != null) {
                                    string msg = ChatUtil.resources.GetString("locked_error") + " " + status.BannedUntil.ToString();
                                    if (StringUtil.IsNotEmpty(status.Comment)) {
                                        msg += "\n" + ChatUtil.resources.GetString("locked_comment") + " " + status.Comment; 
                                    }
                                    retryAllowed = false;
                                    throw new ChatException (msg);
                                }
                            }
                        }
                        lastException = null;
                    }
                    catch (Exception ex)
                    {
                        if (lastException == null) lastException = ex;
                        if (!retryAllowed) break;
                        Thread.Sleep(new TimeSpan(0, 0, 2));
                        continue;
                    }
                    break;
                }
                if (lastException != null) {
                    ZalraDorUtil.Error(ZalraDor.Instance, lastException);    
                }
            }
        }

        /// <summary>
        /// Returns false if the connection or nickname check fails, and each check has already told
        /// the user. True only means the send was started, because failures are reported later by
        /// the worker thread.
        /// </summary>
        public static bool SendMessage(string message)
        {
            if (!CheckConnected(ZalraDor.Instance)) return false;
            if (!CheckNicknameSet(ZalraDor.Instance)) return false;
            message = message.Trim();
            new SendMessageThread(message);
            return true;
        }

        /// <summary>
        /// Shows the ban dialog modally and sends the ban only on OK, with the chosen days and
        /// comment. A failing call is shown on the main window and is not thrown on.
        /// </summary>
        public static void BanUser(string nickname)
        {
            using (ChatBanForm form = new ChatBanForm(nickname)) {
                if (form.ShowDialog(ZalraDor.Instance) == DialogResult.OK) {
                    try {
                        using (RpcClient client = new RpcClient (RpcClient.ServerType.Chat))
                        {
                          client.ChatBanUser (nickname, form.Days, form.Comment, false, false);
                        }
                    } catch (Exception ex) { ZalraDorUtil.Error(ZalraDor.Instance, ex); }
                }            
            }            
        }
        
        public static void OpenLink(string url)
        {
            if (url.StartsWith("zalrador:"))
            {
                bool startDownload = CheckAutoStartDownload (url);
                ZalradorLinkUtil.OpenLink(ZalraDor.Instance, url, startDownload);
                return;
            }
            if (url.StartsWith("news:"))
            {
                OpenNewsLink (url);
                return;
            }
            if (url.StartsWith("www"))
            {
                url = "http://" + url;
            }
            WinUtil.OpenURL (url);            
        }        
        private static void OpenNewsLink (string url)
        {
            if (!url.StartsWith("news:")) return;
            string group = url.Substring ("news:".Length);
            AppCommandsWindows.Instance.OpenNewsgroup (group);
        }

        /// <summary>
        /// Opens a non-modal send-file window, and does nothing for an empty or null user name.
        /// </summary>
        public static void SendFile (string dstUser)
        {
            if (StringUtil.IsNotEmpty(dstUser))
            {
                ChatSendFileForm form = new ChatSendFileForm(dstUser);
                form.Show();                
            }            
        }
        public static bool SendPrivateMessage(string message, string toUser, Control parent)
        {
            if (!CheckConnected(parent)) return false;
            if (!CheckNicknameSet(ZalraDor.Instance)) return false;
			message = message.Trim();
			new SendMessageThread(message, toUser);
            return true;
        }

        /// <summary>
        /// When not connected, this starts a new connection attempt and tells the user, but still
        /// returns false, so the current message is dropped and has to be sent again.
        /// </summary>
        private static bool CheckConnected(Control parent)
        {
            if (ChatServerConnection.Instance.IsConnected) return true;
            // trigger another connect
            ChatServerConnection.Instance.TryConnect();
            MessageBox.Show(parent, resources.GetString("connected"), resources.GetString("connected_title"));
            return false;
        }
        /// <summary>
        /// On an invalid nickname, this explains the problem and opens the configuration form at
        /// the nickname page. It returns false so the caller stops.
        /// </summary>
        public static bool CheckNicknameSet(Control parent)
        {
            if (ChatUtil.IsValidNickname()) return true;

            MessageBox.Show(parent, resources["username"], resources["username_title"]);
            ConfigForm.DoShow(ConfigTarget.Nick);
            return false;
        }

        public static void SetReplyToUser(TextBox text, string user, ref string lastReplyUser)
        {
            if (StringUtil.IsEmpty(user)) return;
            if (!text.Enabled) return;

            string toAdd = text.Text;

            if (lastReplyUser != null)
            {
                string lastReply = "@" + lastReplyUser;
                if (toAdd.Trim().EndsWith(lastReply))
                {
                    toAdd = toAdd.Trim();
                    int pos = toAdd.LastIndexOf(lastReply);
                    if (pos != -1) toAdd = toAdd.Substring(0, pos).Trim();
                }
            }
            
            lastReplyUser = user;

            if (StringUtil.IsEmpty(toAdd))
            {
                toAdd = "@" + user + " ";
            }
            else
            {
                toAdd = toAdd.Trim() + " @" + user;
            }
            text.Text = toAdd;
            text.Focus();
            text.SelectionStart = toAdd.Length;
        }

        public static void SetChatAdmin (Control parent, string nickname)
        {
            if (MessageBox.Show(parent, resources["msg_chatadmin", nickname],
                resources["msg_chatadmin_title"], MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;

            // An exception is only logged and leaves ret false, so the user sees the error message
            // instead of the exception.
            bool ret = false;
            try
            {
                using (RpcClient client = new RpcClient(RpcClient.ServerType.Chat))
                {
                    ret = client.SetChatAdmin (nickname);
                }
            } catch (Exception ex) {
                AppLog.Log ("SetChatAdmin", ex);
            }
            MessageBox.Show(parent, resources[ret ? "msg_chatadmin_success" : "msg_chatadmin_error", nickname],
                resources["msg_chatadmin_title"]);
        }

        /// <summary>
        /// Returns true only when the link parses, asks for a download, and the user confirms. A
        /// link that fails to parse counts as not asking for a download.
        /// </summary>
        private static bool CheckAutoStartDownload (string url)
        {
            bool startDownload = false;
            try
            {
                ZalraDorLink link = ZalraDorLink.ParseLink (url);
                if (link != null && link.StartDownload) startDownload = true;
            } catch (Exception) {}

            if (startDownload && MessageBox.Show(ZalraDor.Instance,
                resources.GetString("autodl_text"), resources.GetString("autodl_title"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) startDownload = false;
            return startDownload;
        }
    }
    
    public class ChatException : Exception
    {
        public ChatException (string msg) : base(msg) {}
    }
}
