/*
 * Picks the articles that may be text posts and sorts them by date. Run decodes each one in memory
 * and joins author, date, subject and body into one text, which is shown in a window created on
 * the main thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using NntpApp.util;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.codec;

namespace NntpApp.task
{
	/// <summary>
	/// Fetches the text posts among the articles and shows them, oldest first, in one window.
	/// </summary>
	public class TaskViewDiscussion : Task
	{
		private string groupName;
		private List<Article> texts = new List<Article>();
		private string content;

		public TaskViewDiscussion(string groupName, List<Article> articles)
		{
			this.groupName = groupName;
			foreach (Article article in articles)
			{
				if (NntpUtil.IsMaybeTextMessage(article))
					texts.Add(article);
			}
			texts.Sort(new Article.SortDate());
			this.Newsgroup = groupName;
			this.QueueText = resources.GetString("view_discussion");
		}

		/// <summary>
		/// False when no article passed the text filter in the constructor.
		/// </summary>
		public bool ExistTextMessages()
		{
			return texts.Count > 0;
		}

		public override void Run()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Article article in texts)
			{
				// A cancel ends the task without showing the text gathered so far.
				if (Canceled)
					return;
				try
				{
					ArticleDecoder decoder = new ArticleDecoder();
					decoder.Decode(groupName, article, NntpClient.Priority.High, null);
					// Posts that decode to a file are left out.
					if (decoder.IsFile)
						continue;
					sb.Append(NntpUtil.FormatAuthor(article.Author)).Append(", ").Append(NntpUtil.FormatDate(article.Date)).Append(": ");
					sb.Append(article.Subject).Append("\r\n\r\n").Append(decoder.Text).Append("\r\n\r\n");
				}
				catch (Exception e)
				{
					// A failing post is logged and skipped, and the others are still shown.
					AppLog.Log("Discussion", e);
				}
			}
			this.content = sb.ToString();
			// No window opens when nothing was gathered.
			if (this.content.Length == 0)
				return;
			ThreadUtilWindows.RunInMainThreadNoWait(forms.ZalraDor.Instance, delegate
			{
				Program.SetLanguage();
				Form form = new ViewSourceForm(this.content);
				form.Text = resources.GetString("view_discussion");
				form.Show();
			});
		}

		private static XResource resources = new XResource("Task View Discussion");
	}
}
