/*
 * Background task that fetches an article's raw header or full source from the server and then
 * shows it in a viewer window on the UI thread. Run downloads with a high-priority client, reports
 * any error and stops if nothing arrived; otherwise it posts ShowForm to the main thread without
 * waiting.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Drawing.Text;
using System.Windows.Forms;

using NntpApp.util;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.update;
using NntpApp.nntp.server;

namespace NntpApp.task
{
	public class TaskViewSource : Task
	{
		private string groupName;
		private Article article;
		private bool onlyHeader;
		private string content;

		public TaskViewSource(string groupName, Article article, bool onlyHeader)
		{
			this.groupName = groupName;
			this.article = article;
			this.onlyHeader = onlyHeader;
			this.Author = article.Author;
			this.Size = article.Size;
			this.Newsgroup = article.GetNewsgroup(groupName);
			this.Date = article.Date;
			this.QueueText = (onlyHeader) ? resources.GetString("view_header") : resources.GetString("view_source");
		}

		public override void Run()
		{
			// Reset so a repeated run never shows text from an earlier download.
			this.content = null;
			NntpClient client = new NntpClient(NntpClient.Priority.High);
			try
			{
				if (StringUtil.IsEmpty(this.groupName))
					this.groupName = article.Newsgroup;
				if (onlyHeader)
					this.content = client.GetArticleHeader(this.groupName, GetMessageID(article), article.IsUploadFile);
				else
					this.content = client.GetArticleComplete(this.groupName, GetMessageID(article), article.IsUploadFile);
			}
			catch (Exception e)
			{
				AppEvents.Error(e);
			}
			if (this.content == null) return;
			ThreadUtilWindows.RunInMainThreadNoWait(forms.ZalraDor.Instance, delegate
			{
				ShowForm();
			});
		}

		string GetMessageID(Article article)
		{
			// For a multipart article the first part's message ID is requested, falling back to
			// the article's own ID when part 1 is missing.
			if (article.IsMultipart())
			{
				Article part = article.GetPart(1);
				if (part != null)
					return part.MessageID;
			}
			return article.MessageID;
		}

		private void ShowForm()
		{
			Program.SetLanguage();
			Form form = new ViewSourceForm(this.content);
			form.Text = this.article.Subject;
			form.Show();
		}

		private static XResource resources = new XResource("Task View Source");
	}
}
