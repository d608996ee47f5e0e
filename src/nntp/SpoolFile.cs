using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp {
	/// <summary>
	/// The headers downloaded for a newsgroup (see SpoolMaintenance), kept under the config
	/// folder in spool/&lt;group&gt;/: summary.dat (a GroupSummary with its filegroups) and one
	/// ThreadDetail file with the articles of each filegroup.
	/// </summary>
	public class SpoolFile {
		public static readonly SpoolFile Instance = new SpoolFile();

		private Map<string, GroupSummary> summaries = new Map<string, GroupSummary>();

		private SpoolFile() {
		}

		/// <summary>
		/// The summary of the group (empty if nothing was downloaded yet); reload reads it from
		/// disk again.
		/// </summary>
		public GroupSummary LoadGroupSummary(string group, bool reload) {
			lock(this) {
				GroupSummary summary = summaries[group];
				if(summary == null || reload) {
					summary = new GroupSummary();
					SerializeUtil.Load(summary, Path.Combine(GetFolder(group), "summary.dat"), false);
					if(summary.GroupName == null) {
						summary.GroupName = group;
					}
					foreach(Filegroup fg in summary.Threads) {
						fg.Newsgroup = group;
						fg.QGram = SpoolMaintenance.GetQGram(group, fg.Title, fg.User);
					}
					summaries[group] = summary;
				}
				return summary;
			}
		}

		/// <summary>
		/// The files of a filegroup: those it carries, those downloaded into the spool, or else
		/// those the backend lists for it. Never null.
		/// </summary>
		public List<Article> GetThreadArticles(string group, Filegroup fg) {
			if(fg.Articles != null && fg.Articles.Count > 0) {
				return fg.Articles;
			}
			ThreadDetail detail = LoadThreadDetail(group, fg.MessageID);
			if(detail.Articles.Count > 0) {
				return detail.Articles;
			}
			if(fg.FilegroupID > 0) {
				Filegroup serverFg;
				using(RpcClient client = new RpcClient(RpcClient.ServerType.NGDATABASE)) {
					List<Article> files = client.GetThreadFiles(fg.FilegroupID, out serverFg);
					if(files != null) {
						return files;
					}
				}
			}
			return new List<Article>();
		}

		internal ThreadDetail LoadThreadDetail(string group, string threadID) {
			ThreadDetail detail = new ThreadDetail();
			detail.GroupName = group;
			if(threadID != null) {
				SerializeUtil.Load(detail, GetThreadPath(group, threadID), false);
				detail.GroupName = group;
			}
			detail.ThreadID = threadID;
			return detail;
		}

		internal void Save(GroupSummary summary, List<ThreadDetail> details) {
			Directory.CreateDirectory(GetFolder(summary.GroupName));
			foreach(ThreadDetail detail in details) {
				SerializeUtil.Save(detail, GetThreadPath(summary.GroupName, detail.ThreadID), false);
			}
			lock(this) {
				SerializeUtil.Save(summary, Path.Combine(GetFolder(summary.GroupName), "summary.dat"), true);
			}
		}

		private static string GetFolder(string group) {
			return Path.Combine(Path.Combine(Program.CfgPath, "spool"), FileNameUtil.FixDownloadFilename(group));
		}

		private static string GetThreadPath(string group, string threadID) {
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(threadID));
			return Path.Combine(GetFolder(group), BitConverter.ToString(hash).Replace("-", "") + ".dat");
		}
	}
}
