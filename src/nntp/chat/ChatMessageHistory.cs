/*
 * Holds a single in-memory chat history. It keeps the last 20 messages per user and the last 300
 * messages overall, trimming the oldest when a list grows past its limit. All reads and writes
 * lock the instance. Readers get copies of the lists, so callers can iterate without holding the
 * lock. A background thread, started with the singleton, wakes every minute. It drops per-user
 * entries that have not been accessed for over an hour. Reads count as access, because Get
 * refreshes the timestamp.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
    /// <summary>
    /// Keeping all chat messages for each user would be too much. With, only
    /// the last X messages are stored. This is so that if the client disconnects
    /// and later connects again, the message history can be sent. 
    /// The history will be lost if the server crashes or is restarted. 
    /// More recent messages will overwrite old messages.
    /// </summary>
    public class ChatMessageHistory
    {
        public static ChatMessageHistory Instance = new ChatMessageHistory();
        private const int NumUserMessages = 20;
        private const int NumAllMessages = 300;

        private Map<String, Entry> usernameToMessages = new Map<String, Entry>();
        private List<ChatMessage> allMessages = new List<ChatMessage>();

        private ChatMessageHistory()
        {
            ThreadUtil.StartThread("ChatMessageHistory", new ThreadStart(this.Cleanup));
        }

        /// <summary>
        /// Only plain messages, comments and filegroup renames are stored. Comments are filed under
        /// CommentUser rather than User. Other types, or an empty user, are dropped silently.
        /// </summary>
        public void AddMessage(ChatMessage msg)
        {
            if (msg == null)
            {
                return;
            }

            string user = null;
            if (msg.MessageType == ChatMessage.MessageTypeEnum.Message)
            {
                user = msg.User;
            }
            else if (msg.MessageType == ChatMessage.MessageTypeEnum.Comment)
            {
                user = msg.CommentUser;
            }
            else if (msg.MessageType == ChatMessage.MessageTypeEnum.RenameFilegroup)
            {
                user = msg.User;
            }
            else
            {
                return;
            }

            if (StringUtil.IsEmpty(user))
            {
                return;
            }

            lock (this)
            {
                Entry entry = Get(user, true);
                entry.List.Add(msg);
                // The user's list is trimmed from the front, so it holds at most NumUserMessages
                // messages, newest last.
                while (entry.List.Count > NumUserMessages)
                {
                    entry.List.RemoveAt(0);
                }

                if (msg.MessageType != ChatMessage.MessageTypeEnum.PrivateMessage)
                {
                    allMessages.Add(msg);
                    // Each call adds at most one message, so removing a single oldest entry keeps
                    // the global list at no more than NumAllMessages.
                    if (allMessages.Count > NumAllMessages)
                    {
                        allMessages.RemoveAt(0);
                    }
                }
            }
        }

        public List<ChatMessage> GetAllMessages()
        {
            List<ChatMessage> msgs;
            lock (this)
            {
                msgs = new List<ChatMessage>(allMessages);
            }
            return msgs;
        }

        /// <summary>
        /// Only plain messages with non-empty text and user are checked. The last stored entry that
        /// is not this same object is compared by text. This works whether or not msg has already
        /// been added. Example: a stored list of ["hi", msg] with msg text "hi" compares against
        /// the first "hi" and returns true.
        /// </summary>
        public bool IsDuplicate(ChatMessage msg)
        {
            if (msg == null)
            {
                return false;
            }
            if (msg.MessageType != ChatMessage.MessageTypeEnum.Message)
            {
                return false;
            }

            if (StringUtil.IsEmpty(msg.Message) || StringUtil.IsEmpty(msg.User))
            {
                return false;
            }

            lock (this)
            {
                Entry entry = Get(msg.User, false);
                if (entry == null || entry.List == null || entry.List.Count == 0)
                {
                    return false;
                }

                ChatMessage prevMsg = null;
                foreach (ChatMessage e in entry.List)
                {
                    if (e != msg)
                    {
                        prevMsg = e;
                    }
                }
                if (prevMsg != null && 
                    prevMsg.Message == msg.Message && 
                    prevMsg != msg)
                {
                    return true;
                }
            }
            return false;
        }

        public List<ChatMessage> GetMessagesForUser(String username)
        {
            List<ChatMessage> list;
            lock (this)
            {
                Entry entry = Get(username, false);
                if (entry == null)
                {
                    list = new List<ChatMessage>();
                }
                else
                {
                    list = new List<ChatMessage>(entry.List);
                }
            }
            return list;
        }

        /// <summary>
        /// A missing key reads as null from the map. A new entry is created only when create is
        /// true. Any found or created entry gets its LastAccessed refreshed.
        /// </summary>
        private Entry Get(String username, bool create)
        {
            Entry entry = usernameToMessages[username];
            if (entry == null)
            {
                if (create)
                {
                    usernameToMessages[username] = entry = new Entry();
                }
            }
            if (entry != null)
            {
                entry.LastAccessed = DateTime.Now;
            }
            return entry;
        }

        private void Cleanup()
        {
            while (true)
            {
                Thread.Sleep(new TimeSpan(0, 1, 0));

                try
                {
                    lock (this)
                    {
                        // The keys are copied first so that entries can be removed while looping.
                        // An exception is logged and the loop sleeps and tries again instead of
                        // ending the thread.
                        foreach (string username in new List<string>(usernameToMessages.Keys))
                        {
                            Entry entry = usernameToMessages[username];
                            if (entry != null)
                            {
                                if ((DateTime.Now - entry.LastAccessed).TotalMinutes > 60)
                                    // The user has been disconnected or not online for
                                    // one hour. The memory we save by removing his entry
                                    // is more important than keeping the info.
                                {
                                    usernameToMessages.Remove(username);
                                }
                            }
                        }
                    }
                }
                catch (Exception ee)
                {
                    AppLog.Log(ee);
                }
            }
        }


        private class Entry
        {
            public List<ChatMessage> List =  new List<ChatMessage>();
            public DateTime LastAccessed = DateTime.Now;
        }
    }
}
