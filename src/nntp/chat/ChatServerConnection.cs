/*
 * Keeps one shared chat connection running on a background thread while at least one message
 * listener is registered. AddListener and RemoveListener switch the doConnect flag. The thread
 * started in the constructor waits on this object's monitor until that flag is set, then connects
 * and passes incoming messages to Received. Received updates the user set, the message history and
 * the private-chat windows, and forwards messages to listeners. The same monitor lock guards the
 * listener list, the user set and the private-window map. Failed rounds raise an error counter
 * that lengthens the pause before the next connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
	public class ChatServerConnection
	{
		/// <summary>
		/// Single shared instance; its constructor starts the connection thread, so the thread runs
		/// from the first use of the class.
		/// </summary>
		public static readonly ChatServerConnection Instance =
			new ChatServerConnection();

		public bool ShowAnonymousUsers;

		RpcClient client = null;
		bool isConnected = false;
		bool doConnect = false;
		/// <summary>
		/// Counts failed connection rounds. Received resets it to zero on any message, and
		/// GetWaitTime turns it into a reconnect pause.
		/// </summary>
		int errors;
		Set<ChatUser> users = new Set<ChatUser>();
		Map<string, ChatPrivateMessageForm> privateMsgForms = new Map<string, ChatPrivateMessageForm>();

		private ChatServerConnection()
		{
			ShowAnonymousUsers = true;
			ThreadUtil.StartThread("ChatServerConnection", new System.Threading.ThreadStart(Run));
		}

		public bool IsConnected
		{
			get { return isConnected; }
			set { isConnected = value; }
		}

		public ChatUser[] GetUserList()
		{
			List<ChatUser> all;
			lock (this)
			{
				// The set is copied under the lock, so the filtering and sorting below work on a
				// private list while Received may replace or change the set.
				all = new List<ChatUser>(this.users.GetEntries());
			}

			if (!ShowAnonymousUsers)
				all = RemoveAnonymous(all);

			all.Sort(ChatUser.SortAdminName);
			return all.ToArray();
		}

		readonly List<RpcClient.ChatMessageReceivedDlg> listeners = new List<RpcClient.ChatMessageReceivedDlg>();

		public void AddListener(RpcClient.ChatMessageReceivedDlg listener)
		{
			lock (this)
			{
				if (listener == null)
					return;

				listeners.Add(listener);
				DoConnect(true);
			}
		}

		public void RemoveListener(RpcClient.ChatMessageReceivedDlg listener)
		{
			lock (this)
			{
				if (listener == null)
					return;

				listeners.Remove(listener);
				// Removing the last listener clears the flag. This does not wake the thread, and
				// an open connection keeps running until Received next sees the cleared flag.
				DoConnect(listeners.Count > 0);
			}
		}

		/// <summary>
		/// Only a change to true pulses, which wakes the thread blocked in Wait.
		/// </summary>
		private void DoConnect(bool doConnect)
		{
			lock (this)
			{
				if (this.doConnect == doConnect)
					return; // No change

				this.doConnect = doConnect;
				if (doConnect)
					Monitor.PulseAll(this);
			}
		}

		private void Run()
		{
			while (true)
			{
				try
				{
					Wait(); // Return when doConnect changes to true
					Connect();
					try
					{
						client.ChatReceive(new RpcClient.ChatMessageReceivedDlg(Received));
					}
					finally
					{
						// The client is closed even when ChatReceive throws. The exception then
						// reaches the outer catch, which counts it, and the loop starts over at
						// Wait.
						Close();
					}
				}
				catch (Exception)
				{
					errors++;
				}
			}
		}

		/// <summary>
		/// Monitor.Wait needs the lock held, so both waits run inside lock blocks. The first loop
		/// rechecks doConnect after each wakeup, so a pulse from TryConnect alone does not start a
		/// connection. The second wait is the reconnect pause and ends early on any pulse.
		/// </summary>
		void Wait()
		{
			lock (this)
			{
				while(!doConnect)
					Monitor.Wait(this);
			}
            
			TimeSpan span = GetWaitTime();
			if (span.TotalSeconds > 0)
			{
				lock (this)
				{
					Monitor.Wait(this, span);
				}
			}
		}

		/// <summary>
		/// Example: after 31 to 60 failed rounds the pause is one second, after 61 or more it is
		/// five seconds, and below that there is no pause.
		/// </summary>
		TimeSpan GetWaitTime()
		{
			if (errors > 60)
				return new TimeSpan(0, 0, 5);
			else if (errors > 30)
				return new TimeSpan(0, 0, 1);
			else
				return new TimeSpan(0, 0, 0);
		}

		/// <summary>
		/// Pulsing cuts a running reconnect pause short, so the next attempt starts at once when
		/// doConnect is set.
		/// </summary>
		public void TryConnect()
		{
			lock (this)
			{
				Monitor.PulseAll(this);
			}
		}

		/// <summary>
		/// Runs on the connection thread, called from ChatReceive for incoming messages.
		/// </summary>
		bool Received(ChatMessage msg)
		{
			errors = 0;
			if (msg.MessageType == ChatMessage.MessageTypeEnum.USER_LIST)
			{
				lock (this)
				{
					users = new Set<ChatUser>(msg.UserList);
				}
			}
			if (msg.MessageType == ChatMessage.MessageTypeEnum.CONNECT)
			{
				lock (this)
				{
					users.Add(new ChatUser(msg.User, msg.UserIsAdmin));
				}
			}
			if (msg.MessageType == ChatMessage.MessageTypeEnum.DISCONNECT)
			{
				lock (this)
				{
					users.Remove(new ChatUser(msg.User, msg.UserIsAdmin));
				}
			}
			if (msg.MessageType == ChatMessage.MessageTypeEnum.NORMAL ||
				msg.MessageType == ChatMessage.MessageTypeEnum.ME ||
                msg.MessageType == ChatMessage.MessageTypeEnum.RENAME)
			{
				ChatMessageHistory.Instance.AddMessage(msg);
			}
			if (msg.MessageType == ChatMessage.MessageTypeEnum.IGNORE &&
			    ChatIgnoreUser.Instance.IsIgnored(msg.User))
			{
				ChatIgnoreUser.Instance.IgnoreUser(msg.Message);
			}
			if (msg.MessageType != ChatMessage.MessageTypeEnum.PING)
			{
				// Listeners are called on a copy taken under the lock and outside it. A listener
				// may therefore add or remove listeners without changing the list being iterated.
				// PING messages are not forwarded.
				RpcClient.ChatMessageReceivedDlg[] snapshot;
				lock (this)
				{
					snapshot = listeners.ToArray();
				}
				foreach (RpcClient.ChatMessageReceivedDlg listener in snapshot)
				{
					listener(msg);
				}
			}
			if (msg.MessageType == ChatMessage.MessageTypeEnum.PM_PLEASE_REQUEST_OTHER)
				OpenPrivateChat(msg.User, msg, false);
			if (msg.MessageType == ChatMessage.MessageTypeEnum.BAN_VOTE_START)
				OpenBanVote(msg);
            if (msg.MessageType == ChatMessage.MessageTypeEnum.RENAME)
                ServerFilegroupRename.AddSearchResultFilter(msg.RenameFilegroup.FilegroupID, msg.RenameFilegroup.Title);
			
			// Gracefully shut down thread
			if (!this.doConnect)
				return false;

			return true;
		}

		private void Connect()
		{
			// Uses the primary news server when an account is configured, else the FREEZONE
			// server.
			client = new RpcClient(AppConfig.Instance.IsAccountConfigured()? RpcClient.ServerType.PRIMARY_NEWSSERVER: RpcClient.ServerType.FREEZONE);
			isConnected = true;
		}

		private void Close()
		{
			isConnected = false;
			if (client != null)
			{
				client.Close();
				client = null;
			}
		}

		#region OpenBanVote

		delegate void OpenBanVoteDlg(ChatMessage msg);

		/// <summary>
		/// Runs on the connection thread. Invoke moves the form creation onto the main window's
		/// thread and blocks until it finishes.
		/// </summary>
		void OpenBanVote(ChatMessage msg)
		{
			try
			{
				// Do not open ban vote while using other tabs
				if (!ZalraDor.Instance.IsChatTabSelected())
					return;

				ZalraDor.Instance.Invoke(new OpenBanVoteDlg(_OpenBanVote), msg);
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		void _OpenBanVote(ChatMessage msg)
		{
			try
			{
				ChatBanVoteForm banVoteForm = new ChatBanVoteForm(msg);
				banVoteForm.Show();
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region OpenPrivateChat

		public void OpenPrivateChat(string user, bool isInitiator)
		{
			if (user == null)
			  return;

            OpenPrivateChat(user, null, isInitiator);
		}

		public void OpenPrivateChat(string user, ChatMessage msg, bool isInitiator)
		{
			try
			{
				if (user == null || ChatIgnoreUser.Instance.IsIgnored(user))
					return;

				if (user == ChatUtil.GetNickname())
					return; // Don't open priv chat with self

				// Lookup, creation and map update run on the main thread under the lock, so
				// messages for one user share one window. A disposed window left in the map is
				// dropped and replaced. A window opened by an incoming request may start minimized
				// by setting. An existing window is only restored and raised when the local user
				// initiated the chat.
				ThreadUtilWindows.RunInMainThreadWait(delegate
				{
					try
					{
						lock (this)
						{
							ChatPrivateMessageForm form = privateMsgForms[user];
							if (form != null && form.IsDisposed)
							{
								privateMsgForms.Remove(user);
								form = null;
							}
							if (form == null)
							{
								form = new ChatPrivateMessageForm(user, isInitiator);
								form.Closing += PrivateMsgFormClosing;
								privateMsgForms[user] = form;
								if (msg != null)
									form.MessageReceived(msg);
								if (!isInitiator && AppConfig.Instance.GetPrivateMsgMimimized())
									form.WindowState = FormWindowState.Minimized;
								form.Show();
							}
							else if (isInitiator)
							{
								if (form.WindowState == FormWindowState.Minimized)
									form.WindowState = FormWindowState.Normal;
								form.BringToFront();
							}
						}
					}
					catch (Exception e)
					{
						AppLog.Log(e);
					}
				});
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		/// <summary>
		/// Drops the closing window from the map, so the next OpenPrivateChat for that user creates
		/// a new one.
		/// </summary>
		private void PrivateMsgFormClosing(object sender, CancelEventArgs e)
		{
			if (!(sender is ChatPrivateMessageForm))
				return;
			ChatPrivateMessageForm form = (ChatPrivateMessageForm) sender;
			lock (this)
			{
				privateMsgForms.Remove(form.User);
			}
		}

		#endregion

		#region Utility methods

		private static bool IsAnonymous(string username)
		{
			return ChatUtil.IsAnonymous(username);
		}

		/// <summary>
		/// Returns a new list without anonymous nicknames; the input list is left unchanged.
		/// </summary>
		public static List<ChatUser> RemoveAnonymous(List<ChatUser> users)
		{
			List<ChatUser> ret = new List<ChatUser>();
			foreach (ChatUser user in users)
			{
				if (IsAnonymous(user.Nickname))
					continue;
				ret.Add(user);
			}
			return ret;
		}
		#endregion
	}
}
