/*
 * Collects sender, subject and body for one newsgroup, builds the article lines and posts them on
 * a background thread. A non-empty reference string becomes a References header, and the sender
 * starts as the stored login.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Writes a text message to a newsgroup, or a reply (references) to a message, and posts it
	/// through NntpClient.
	/// </summary>
	public class WriteMessageForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("Write Message");

		private string group;
		private string references;
		private TextBox textFrom;
		private TextBox textSubject;
		private TextBox textBody;
		private Button buttonSend;
		private Button buttonCancel;

		public WriteMessageForm(string group, string subject, string references)
		{
			this.group = group;
			this.references = references;
			InitializeComponent();
			this.Text = resources.Title + " - " + group;
			this.textFrom.Text = AppConfig.Instance.GetLogin();
			this.textSubject.Text = subject ?? "";
			WinUtil.InitColors(this);
		}

		private void InitializeComponent()
		{
			Label labelFrom = new Label();
			Label labelSubject = new Label();
			this.textFrom = new TextBox();
			this.textSubject = new TextBox();
			this.textBody = new TextBox();
			this.buttonSend = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			labelFrom.Location = new Point(8, 11);
			labelFrom.Size = new Size(70, 20);
			labelFrom.Text = resources["from"];
			this.textFrom.Name = "textFrom";
			this.textFrom.Location = new Point(80, 8);
			this.textFrom.Size = new Size(472, 20);
			this.textFrom.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			labelSubject.Location = new Point(8, 37);
			labelSubject.Size = new Size(70, 20);
			labelSubject.Text = resources["subject"];
			this.textSubject.Name = "textSubject";
			this.textSubject.Location = new Point(80, 34);
			this.textSubject.Size = new Size(472, 20);
			this.textSubject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBody.Name = "textBody";
			this.textBody.Multiline = true;
			this.textBody.ScrollBars = ScrollBars.Both;
			this.textBody.AcceptsReturn = true;
			this.textBody.Font = new Font(FontFamily.GenericMonospace, 9);
			this.textBody.Location = new Point(8, 62);
			this.textBody.Size = new Size(544, 300);
			this.textBody.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.buttonSend.Name = "buttonSend";
			this.buttonSend.Location = new Point(396, 370);
			this.buttonSend.Size = new Size(76, 23);
			this.buttonSend.Text = resources["send"];
			this.buttonSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonSend.Click += new EventHandler(this.buttonSend_Click);
			this.buttonCancel.Location = new Point(476, 370);
			this.buttonCancel.Size = new Size(76, 23);
			this.buttonCancel.Text = resources.Cancel;
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Click += delegate { Close(); };
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(560, 400);
			this.Controls.AddRange(new Control[] { labelFrom, this.textFrom, labelSubject, this.textSubject, this.textBody, this.buttonSend, this.buttonCancel });
			this.Name = "WriteMessageForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The article: header, blank line, body. Text goes out as UTF-8, one char per byte as
		/// NntpProtocol sends it.
		/// </summary>
		private string[] CreateMessage()
		{
			// Each UTF-8 byte becomes one Latin-1 char, so "é" (bytes C3 A9) becomes the two chars
			// "Ã©" and the line keeps the exact bytes.
			Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
			List<string> lines = new List<string>();
			lines.Add("From: " + textFrom.Text.Trim());
			lines.Add("Newsgroups: " + group);
			lines.Add("Subject: " + textSubject.Text.Trim());
			if (StringUtil.IsNotEmpty(references))
				lines.Add("References: " + references);
			lines.Add("Content-Type: text/plain; charset=UTF-8");
			lines.Add("Content-Transfer-Encoding: 8bit");
			lines.Add("");
			// CRLF is reduced to LF before splitting, so no line keeps a trailing CR.
			foreach (string line in textBody.Text.Replace("\r\n", "\n").Split('\n'))
				lines.Add(latin1.GetString(Encoding.UTF8.GetBytes(line)));
			for (int i = 0; i < 3; i++)
				lines[i] = latin1.GetString(Encoding.UTF8.GetBytes(lines[i]));
			return lines.ToArray();
		}

		private void buttonSend_Click(object sender, EventArgs e)
		{
			// Only From and Subject are required; an empty body is posted as it is.
			if (StringUtil.IsEmpty(textFrom.Text) || StringUtil.IsEmpty(textSubject.Text))
			{
				MessageBox.Show(this, resources["err_missing"]);
				return;
			}
			// Built here, on the UI thread, because the worker thread must not read the text
			// boxes.
			string[] lines = CreateMessage();
			// Prevents a second post while this one runs; it is enabled again only on failure.
			buttonSend.Enabled = false;
			ThreadUtil.StartThread("PostMessage", delegate
			{
				try
				{
					new NntpClient(NntpClient.Priority.High).PostMessage(group, lines);
					// Success closes the form on the UI thread.
					ThreadUtilWindows.RunInMainThreadNoWait(this, delegate { Close(); });
				}
				catch (Exception ex)
				{
					AppLog.Log("Post message", ex);
					ThreadUtilWindows.RunInMainThreadNoWait(this, delegate
					{
						buttonSend.Enabled = true;
						MessageBox.Show(this, resources["err_post"] + "\n" + ex.Message);
					});
				}
			});
		}
	}
}
