using System;
using System.Collections.Generic;
using System.IO;
using NntpApp.nntp.server;
using NntpApp.nntp.verify;
using NntpApp.par;
using NntpApp.util;

namespace NntpApp.nntp.autodl
{
	/// <summary>
	/// The articles that searches located for one task: one article per missing file of the set,
	/// and the recovery volumes of the set. It remembers every article it has seen, so a later
	/// search only reports what is new.
	/// </summary>
	public class SearchResultDatabase
	{
		private DownloadTask task;
		private Set<string> seen = new Set<string>();
		private Map<string, Article> located = new Map<string, Article>();
		private List<Article> recovery = new List<Article>();
		private Set<long> threadIDs = new Set<long>();
		private Set<string> requested = new Set<string>();

		public SearchResultDatabase(DownloadTask task)
		{
			this.task = task;
		}

		/// <summary>
		/// Returns true when the article was not seen before and belongs to the set, either as
		/// one of its files or as a recovery volume.
		/// </summary>
		public bool ProcessArticle(Article article)
		{
			lock (this)
			{
				if (article == null || article.Subject == null || !seen.Add(article.MessageID ?? article.Subject))
					return false;
				string subject = article.Subject.ToLower();
				FileDescription match = null;
				if (subject.IndexOf(".par2") == -1)
				{
					// The longest file name wins, so "a.rar" does not take the article of "a.rar.001".
					foreach (FileDescription fd in task.ParRepairStatus.FileDescriptions)
					{
						if (subject.IndexOf(fd.FileName.ToLower()) != -1 && (match == null || fd.FileName.Length > match.FileName.Length))
							match = fd;
					}
				}
				if (match != null)
				{
					if (located[Key(match)] != null)
						return false;
					located[Key(match)] = article;
				}
				else if (VerifyUtil.IsParOrPar2Article(article) && subject.IndexOf(".vol") != -1
					&& task.BaseName != null && subject.IndexOf(task.BaseName.ToLower()) != -1)
				{
					recovery.Add(article);
				}
				else
				{
					return false;
				}
				if (article is ServerArticle && ((ServerArticle)article).ThreadID > 0)
				{
					threadIDs.Add(((ServerArticle)article).ThreadID);
					if (task.KnownThreadID == 0)
						task.KnownThreadID = ((ServerArticle)article).ThreadID;
				}
				return true;
			}
		}

		public bool IsFileLocated(FileDescription fd)
		{
			lock (this)
			{
				return located[Key(fd)] != null;
			}
		}

		public Article GetArticle(FileDescription fd)
		{
			lock (this)
			{
				return located[Key(fd)];
			}
		}

		public Set<long> GetKnownThreadIDs()
		{
			lock (this)
			{
				return new Set<long>(threadIDs);
			}
		}

		/// <summary>
		/// Recovery volumes not requested yet, smallest first.
		/// </summary>
		public List<Article> GetRecoveryArticles()
		{
			lock (this)
			{
				List<Article> list = ListUtil.Filter<Article>(recovery, delegate(Article a) { return !requested.Contains(a.MessageID); });
				list.Sort(new Article.SortSize());
				return list;
			}
		}

		/// <summary>
		/// Size of the recovery volumes located but not requested yet.
		/// </summary>
		public long GetRecoveryBytes()
		{
			long sum = 0;
			foreach (Article a in GetRecoveryArticles())
				sum += a.Size;
			return sum;
		}

		/// <summary>
		/// Marks the article as queued for download. Returns false when it already was.
		/// </summary>
		public bool SetRequested(Article article)
		{
			lock (this)
			{
				return requested.Add(article.MessageID);
			}
		}

		/// <summary>
		/// Forgets an article whose download failed, so the file counts as missing again and the
		/// next search can locate another copy.
		/// </summary>
		public bool Remove(string messageID)
		{
			lock (this)
			{
				bool removed = recovery.RemoveAll(delegate(Article a) { return a.MessageID == messageID; }) > 0;
				foreach (string key in new List<string>(located.Keys))
				{
					if (located[key].MessageID == messageID)
					{
						located.Remove(key);
						removed = true;
					}
				}
				requested.Remove(messageID);
				return removed;
			}
		}

		private static string Key(FileDescription fd)
		{
			return fd.FileName.ToLower();
		}

		internal void Serialize(BinaryWriter w)
		{
			lock (this)
			{
				w.Write(located.Count);
				foreach (string key in located.Keys)
				{
					w.Write(key);
					located[key].SerializeType(w);
				}
				w.Write(recovery.Count);
				foreach (Article a in recovery)
					a.SerializeType(w);
				w.Write(threadIDs.Count);
				foreach (long id in threadIDs)
					w.Write(id);
			}
		}

		internal void Deserialize(BinaryReader r, int version)
		{
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				string key = r.ReadString();
				Article a = Article.DeserializeType(r, version);
				located[key] = a;
				seen.Add(a.MessageID);
			}
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				Article a = Article.DeserializeType(r, version);
				recovery.Add(a);
				seen.Add(a.MessageID);
			}
			for (int n = r.ReadInt32(); n > 0; n--)
				threadIDs.Add(r.ReadInt64());
		}
	}
}
