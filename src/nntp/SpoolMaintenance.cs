using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using NntpApp.util;

namespace NntpApp.nntp {
	/// <summary>
	/// Downloads the headers of a newsgroup (GROUP, XOVER) into the spool: the parts "(n/m)" of a
	/// file become an ArticleMultipart, and the files of one post (same poster, same subject
	/// apart from file name and counters) a filegroup. Update fetches the articles newer than the
	/// last update (the newest HeadersPerStep at first), DownloadMoreHeaders the next
	/// HeadersPerStep older ones, DownloadAllHeaders all older ones. One update runs per group.
	/// </summary>
	public static class SpoolMaintenance {
		private const int HeadersPerStep = 5000;
		private const int HeadersPerRequest = 1000;
		private static readonly TimeSpan UpdateInterval = TimeSpan.FromMinutes(15);
		private static readonly Regex PartCounter = new Regex(@"\((\d+)/(\d+)\)\s*$");
		private static readonly Regex FileAndCounters = new Regex("\"[^\"]*\"|[\\(\\[]\\d+/\\d+[\\)\\]]");

		private static Map<string, HeaderUpdateCommand> running = new Map<string, HeaderUpdateCommand>();
		private static Set<string> canceled = new Set<string>();

		/// <summary>
		/// Starts an update unless one runs or (without force) the last was less than 15
		/// minutes ago.
		/// </summary>
		public static void CheckUpdate(string group, bool force) {
			GroupSummary summary = SpoolFile.Instance.LoadGroupSummary(group, false);
			if(force || summary.IsNew || DateTime.Now - summary.LastUpdateNew > UpdateInterval) {
				Start(group, HeaderUpdateCommand.Update);
			}
		}

		public static HeaderUpdateCommand GetCurrentUpdateTask(string group) {
			lock(running) {
				return running.ContainsKey(group) ? running[group] : HeaderUpdateCommand.Idle;
			}
		}

		public static void DownloadMoreHeaders(string group) {
			Start(group, HeaderUpdateCommand.UpdateManual);
		}

		public static void DownloadAllHeaders(string group) {
			Start(group, HeaderUpdateCommand.UpdateAll);
		}

		/// <summary>
		/// Stops the update after the current request; what was fetched is kept.
		/// </summary>
		public static void CancelUpdate(string group) {
			lock(running) {
				if(running.ContainsKey(group)) {
					canceled.Add(group);
				}
			}
		}

		private static void Start(string group, HeaderUpdateCommand cmd) {
			lock(running) {
				if(running.ContainsKey(group)) {
					return;
				}
				running[group] = cmd;
				canceled.Remove(group);
			}
			AppEvents.FireHeaderDownloadChanged();
			ThreadUtil.StartThread("Headers " + group, delegate {
				try {
					Update(group, cmd);
				}
				catch(Exception e) {
					AppLog.Log("Headers " + group, e);
				}
				finally {
					lock(running) {
						running.Remove(group);
						canceled.Remove(group);
					}
					AppEvents.FireHeaderDownloadChanged();
				}
			});
		}

		private static bool IsCanceled(string group) {
			lock(running) {
				return canceled.Contains(group) || AppEvents.ClosingApp;
			}
		}

		/// <summary>
		/// Fetches the range the command asks for, newest first for older headers.
		/// </summary>
		internal static void Update(string group, HeaderUpdateCommand cmd) {
			NntpClient client = new NntpClient(NntpClient.Priority.Low);
			NntpProtocol.GroupInfo info = client.GetGroupInfo(group);
			GroupSummary summary = SpoolFile.Instance.LoadGroupSummary(group, false);
			if(cmd == HeaderUpdateCommand.Update || summary.CurMessageIndex < 0) {
				long first = summary.CurMessageIndex < 0 ? Math.Max(info.First, info.Last - HeadersPerStep + 1) : summary.CurMessageIndex + 1;
				Fetch(client, group, summary, Math.Max(first, info.First), info.Last);
				summary.LastUpdateNew = DateTime.Now;
				summary.IsNew = false;
			}
			if(cmd != HeaderUpdateCommand.Update) {
				long last = summary.FirstMessageIndex - 1;
				long first = cmd == HeaderUpdateCommand.UpdateAll ? info.First : Math.Max(info.First, last - HeadersPerStep + 1);
				for(long to = last; to >= first && !IsCanceled(group); to -= HeadersPerRequest) {
					Fetch(client, group, summary, Math.Max(first, to - HeadersPerRequest + 1), to);
				}
			}
			SpoolFile.Instance.Save(summary, new List<ThreadDetail>());
		}

		private static void Fetch(NntpClient client, string group, GroupSummary summary, long first, long last) {
			for(long from = first; from <= last && !IsCanceled(group); from += HeadersPerRequest) {
				long to = Math.Min(last, from + HeadersPerRequest - 1);
				List<NntpProtocol.MessageInfo> headers = client.GetOverviewAsList(group, from + "-" + to,
					NewsgroupEncoding.GetEncodingForNewsgroup(group));
				lock(summary) {
					Merge(group, summary, headers);
					// only as far as XOVER answered: inn2 lists a new article a moment after GROUP counts it
					foreach(NntpProtocol.MessageInfo msg in headers) {
						summary.CurMessageIndex = Math.Max(summary.CurMessageIndex, msg.Number);
					}
					summary.FirstMessageIndex = summary.FirstMessageIndex < 0 ? from : Math.Min(summary.FirstMessageIndex, from);
				}
				AppEvents.FireThreadUpdated(null);
			}
		}

		/// <summary>
		/// Adds the headers to the filegroups of the summary and to their spool files.
		/// </summary>
		internal static void Merge(string group, GroupSummary summary, List<NntpProtocol.MessageInfo> headers) {
			Map<string, ThreadDetail> details = new Map<string, ThreadDetail>();
			// a copy, so that lists being shown are not changed under them
			List<Filegroup> threads = new List<Filegroup>(summary.Threads);
			foreach(NntpProtocol.MessageInfo msg in headers) {
				Article article = new Article();
				article.MessageID = msg.MessageID;
				article.Subject = msg.Subject;
				article.Author = msg.From;
				article.Date = msg.Date;
				article.Size = msg.Bytes;
				article.Newsgroup = group;

				Filegroup fg = FindFilegroup(group, threads, article);
				ThreadDetail detail = details[fg.MessageID];
				if(detail == null) {
					detail = SpoolFile.Instance.LoadThreadDetail(group, fg.MessageID);
					details[fg.MessageID] = detail;
				}
				if(detail.MessageIDToArticle.ContainsKey(msg.MessageID)) {
					continue;
				}
				detail.MessageIDToArticle[msg.MessageID] = article;
				Match m = PartCounter.Match(msg.Subject);
				int total = m.Success ? int.Parse(m.Groups[2].Value) : 1;
				int number = m.Success ? int.Parse(m.Groups[1].Value) : 1;
				if(total <= 1 || number < 1 || number > total) {
					detail.Articles.Add(article);
					fg.CountFiles++;
				}
				else if(AddPart(detail, article, number, total)) {
					fg.CountFiles++;
				}
				fg.Size += article.Size;
				if(article.Date > fg.LastDate) {
					fg.LastDate = article.Date;
				}
				if(article.Date < fg.FirstDate) {
					fg.FirstDate = article.Date;
				}
			}
			foreach(Filegroup fg in threads) {
				if(details.ContainsKey(fg.MessageID) && fg.GetState() == ViewState.Seen) {
					fg.SetState(ViewState.Updated);
				}
			}
			summary.Threads = threads;
			SpoolFile.Instance.Save(summary, new List<ThreadDetail>(details.Values));
		}

		/// <summary>
		/// Adds a part to its file; true if the file is new.
		/// </summary>
		private static bool AddPart(ThreadDetail detail, Article part, int number, int total) {
			string subject = CleanupArticleSubject.Filter(part.Subject);
			ArticleMultipart file = null;
			foreach(Article a in detail.Articles) {
				if(a is ArticleMultipart && a.Subject == subject && a.Author == part.Author) {
					file = (ArticleMultipart)a;
				}
			}
			if(file == null) {
				file = new ArticleMultipart();
				file.Subject = subject;
				file.Author = part.Author;
				file.Date = part.Date;
				file.Newsgroup = part.Newsgroup;
				file.TotalParts = total;
				detail.Articles.Add(file);
				file.Add(part, number);
				return true;
			}
			file.Add(part, number);
			return false;
		}

		/// <summary>
		/// The filegroup of the same poster whose subject without file name and counters is
		/// like the article's; a new one if there is none.
		/// </summary>
		private static Filegroup FindFilegroup(string group, List<Filegroup> threads, Article article) {
			QGram q = GetQGram(group, article.Subject, article.Author);
			foreach(Filegroup fg in threads) {
				if(fg.User == article.Author && fg.QGram != null && q.Equals(fg.QGram, 1) > 0) {
					return fg;
				}
			}
			Filegroup created = new Filegroup();
			created.MessageID = article.MessageID;
			created.User = article.Author;
			created.Title = CleanupArticleSubject.Filter(article.Subject);
			created.Newsgroup = group;
			created.QGram = q;
			created.FirstDate = created.LastDate = article.Date;
			threads.Add(created);
			return created;
		}

		public static QGram GetQGram(string group, string subject, string author) {
			return Filegroup.GetQGram(FileAndCounters.Replace(subject, " "), author, group);
		}
	}
}
