/*
 * Wraps a fixed in-memory list of articles as an ArticleCommands source. The three-argument
 * constructor fills in anything not supplied: a group name taken from the articles, and a thread
 * record built from the whole list. Every getter returns a new copy of the list, and
 * SelectArticles does nothing.
 */
using System.Collections.Generic;

using NntpApp.util;

namespace NntpApp.nntp {
	public class ArticleCommandsVirtual : ArticleCommands {
		
		private List<Article> articles;
		private Filegroup thread;
		private string groupname;
		
		public ArticleCommandsVirtual(List<Article> articles) : this(articles, null, null) {}

		public ArticleCommandsVirtual(List<Article> articles, Filegroup thread) : this(articles, thread, null) {}
		
		public ArticleCommandsVirtual(List<Article> articles, Filegroup thread, string groupname) {
			if (articles == null) {
				articles = new List<Article>();
			}
			this.articles = articles;

			// groupname
			if (StringUtil.IsEmpty(groupname)) {
				// Takes the first article whose Newsgroup is non-empty; if no article has one,
				// groupname becomes "" rather than null.
				foreach (Article a in articles) {
					groupname = a.Newsgroup;
					if (StringUtil.IsNotEmpty(groupname)) {
						break;
					}
				}
				
				if (StringUtil.IsEmpty(groupname)) {
					groupname = "";
				}
			}
			this.groupname = groupname;
			
			// thread
			if (thread == null) {
				// The built thread shares the list passed in rather than a copy of it. Its Size is
				// the sum of the article sizes, so sizes 100 and 250 give 350. Title and MessageID
				// come from the first article, or are empty strings when the list is empty.
				thread = new Filegroup();
				thread.Newsgroup = groupname;
                thread.Articles = articles;
				thread.Size = 0;
                foreach (Article a in articles) {
                    thread.Size += a.Size;
                }
				thread.CountFiles = articles.Count;
				Article article = articles.Count >= 1 ? articles[0] : null;
				if (article != null) {
					thread.Title = article.Subject;
					thread.MessageID = article.MessageID;
				} else {
					thread.Title = "";
					thread.MessageID = "";
				}
			}
			this.thread = thread;
		}

		public override List<Article> GetArticles() {
			return new List<Article>(articles);
		}

		public override List<Article> GetAllArticles() {
			return new List<Article>(articles);
		}

		public override Filegroup GetThread() {
			return thread; 
		}

		public override string GetGroupName() {
			return groupname;
		}
		
		public override void SelectArticles(List<Article> articles) {}

	}

}
