using System;
using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.web
{
	/// <summary>
	/// What the pages fetched from the backend, kept for a few minutes, and the articles the pages
	/// showed, under the number that their links and checkboxes carry.
	/// </summary>
	public class WebCache
	{
		public static readonly WebCache Instance = new WebCache();

		public delegate T CreateDlg<T>();

		private static readonly TimeSpan MaxAge = TimeSpan.FromMinutes(5);

		private class Entry
		{
			public object Value;
			public DateTime Created = DateTime.Now;
		}

		private Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
		private Dictionary<long, Filegroup> filegroups = new Dictionary<long, Filegroup>();
		private Dictionary<long, List<Comment>> comments = new Dictionary<long, List<Comment>>();
		private Dictionary<long, Article> articles = new Dictionary<long, Article>();
		private Dictionary<string, long> articleKeys = new Dictionary<string, long>();

		/// <summary>
		/// The stored value while it is younger than five minutes, else create's new one.
		/// </summary>
		public T Get<T>(string key, CreateDlg<T> create)
		{
			lock (entries)
			{
				Entry e;
				if (entries.TryGetValue(key, out e) && DateTime.Now - e.Created < MaxAge)
					return (T)e.Value;
			}
			T value = create();
			lock (entries)
			{
				entries[key] = new Entry { Value = value };
				// drop what has expired
				foreach (string k in new List<string>(entries.Keys))
				{
					if (DateTime.Now - entries[k].Created >= MaxAge)
						entries.Remove(k);
				}
			}
			return value;
		}

		public void SetFilegroup(Filegroup fg)
		{
			lock (filegroups)
				filegroups[fg.FilegroupID] = fg;
		}

		public Filegroup GetFilegroup(long filegroupID)
		{
			lock (filegroups)
			{
				Filegroup fg;
				return filegroups.TryGetValue(filegroupID, out fg) ? fg : null;
			}
		}

		public List<Comment> GetFilegroupComments(long filegroupID)
		{
			lock (comments)
			{
				List<Comment> list;
				return comments.TryGetValue(filegroupID, out list) ? list : null;
			}
		}

		public void SetFilegroupComments(long filegroupID, List<Comment> list)
		{
			lock (comments)
				comments[filegroupID] = list;
		}

		/// <summary>
		/// The article's number; the same article (by ID or Message-ID) keeps its number.
		/// </summary>
		public long AddArticle(Article article)
		{
			string id = article.ID ?? article.MessageID;
			lock (articles)
			{
				long key;
				if (id == null || !articleKeys.TryGetValue(id, out key))
				{
					key = articles.Count + 1;
					if (id != null)
						articleKeys[id] = key;
				}
				articles[key] = article;
				return key;
			}
		}

		public Article GetArticle(long key)
		{
			lock (articles)
			{
				Article a;
				return articles.TryGetValue(key, out a) ? a : null;
			}
		}
	}
}
