/*
 * Runs a three-page wizard over one Upload object that all pages share. An edited upload is
 * cloned, so the pages change only the copy; a new one starts with the given title and a single
 * link. ShowPanel shows one page, sets the Back and Next buttons and lets the page decide whether
 * Next is enabled. Next verifies the current page and moves on. On the last page it saves through
 * Save and closes with OK; if saving throws, it shows the error and the form stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// The upload wizard: link and title, category and newsgroup, comment. Finish saves the upload
	/// on the server (ID 0 queues a new one) and ends with OK. An edited upload is changed only
	/// when saved.
	/// </summary>
	public class NewUploadForm : Form
	{
		private static XResource resources = new XResource("New Upload");

		private Upload upload;
		private bool isRSS;
		private NewUploadPanel[] panels;
		private int current;

		private NewUploadPanel1 newUploadPanel1;
		private NewUploadPanel2 newUploadPanel2;
		private NewUploadPanel3 newUploadPanel3;
		private Button buttonBack;
		private Button buttonNext;
		private Button buttonCancel;
		private System.ComponentModel.Container components = null;

		public static string TitleEdit
		{
			get { return resources["title_edit"]; }
		}

		public NewUploadForm(Upload upload, string title, string url, bool isRSS)
		{
			InitializeComponent();
			this.isRSS = isRSS;
			if (upload != null)
			{
				// Cloning means a cancelled wizard leaves the caller's upload unchanged.
				this.upload = upload.Clone();
			}
			else
			{
				this.upload = new Upload();
				this.upload.Title = title;
				// A null url gives null Links, which SaveUpload sends as an empty link list.
				this.upload.Links = url != null ? new string[] { url } : null;
			}

			Icon = ZalraDor.AppIcon;
			// The test uses the parameter, because this.upload is never null at this point.
			Text = upload != null ? TitleEdit : resources.Title;
			buttonBack.Text = resources["back"];
			buttonCancel.Text = resources.Cancel;

			panels = new NewUploadPanel[] { newUploadPanel1, newUploadPanel2, newUploadPanel3 };
			foreach (NewUploadPanel panel in panels)
			{
				// Every panel gets the same Upload instance, so values set on one page are seen by
				// the others.
				panel.Parent = this;
				panel.Init(this.upload);
			}
			WinUtil.InitColors(this);
			ShowPanel(0);
		}

		public void SetNextButtonEnabled(bool enabled)
		{
			buttonNext.Enabled = enabled;
		}

		private void ShowPanel(int index)
		{
			current = index;
			for (int i = 0; i < panels.Length; i++)
				panels[i].Visible = i == index;
			buttonBack.Enabled = index > 0;
			// With three panels, index 2 is the last page and shows the finish text; indexes 0 and
			// 1 show next.
			buttonNext.Text = index == panels.Length - 1 ? resources["finish"] : resources["next"];
			panels[index].PanelActivated();
			// The page's own check runs last, so it overrides any earlier Next state.
			panels[index].CheckNextButtonEnabled();
		}

		private void buttonBack_Click(object sender, EventArgs e)
		{
			if (current > 0)
				ShowPanel(current - 1);
		}

		private void buttonNext_Click(object sender, EventArgs e)
		{
			// A page that fails verification keeps the wizard on that page.
			if (!panels[current].Verify())
				return;
			if (current < panels.Length - 1)
			{
				ShowPanel(current + 1);
				return;
			}

			WinUtil.SetBusy(this, true);
			try
			{
				Save(upload, isRSS);
				DialogResult = DialogResult.OK;
				Close();
			}
			catch (Exception ex)
			{
				ZalraDorUtil.Error(this, ex);
			}
			finally
			{
				// The busy state is reset whether saving succeeded or threw.
				WinUtil.SetBusy(this, false);
			}
		}

		/// <summary>
		/// A new RSS feed is saved like an upload, then put into the RSS state.
		/// </summary>
		public static long Save(Upload upload, bool isRSS)
		{
			// The client is disposed after both calls, including when one of them throws.
			using (RpcClient rpc = RpcClient.Upload())
			{
				long id = UploadRPC.SaveUpload(rpc, upload);
				// upload.ID still holds its value from before saving, so only a new upload (ID 0)
				// is put into the RSS state, addressed by the ID the server returned.
				if (isRSS && upload.ID == 0)
					UploadRPC.SetUploadState(rpc, id, Upload.StateRSS, "");
				return id;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.newUploadPanel1 = new NntpApp.nntp.upload.NewUploadPanel1();
			this.newUploadPanel2 = new NntpApp.nntp.upload.NewUploadPanel2();
			this.newUploadPanel3 = new NntpApp.nntp.upload.NewUploadPanel3();
			this.buttonBack = new System.Windows.Forms.Button();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// newUploadPanel1
			// 
			this.newUploadPanel1.Location = new System.Drawing.Point(8, 8);
			this.newUploadPanel1.Name = "newUploadPanel1";
			this.newUploadPanel1.Size = new System.Drawing.Size(446, 294);
			this.newUploadPanel1.TabIndex = 0;
			// 
			// newUploadPanel2
			// 
			this.newUploadPanel2.Location = new System.Drawing.Point(8, 8);
			this.newUploadPanel2.Name = "newUploadPanel2";
			this.newUploadPanel2.Size = new System.Drawing.Size(446, 294);
			this.newUploadPanel2.TabIndex = 1;
			// 
			// newUploadPanel3
			// 
			this.newUploadPanel3.Location = new System.Drawing.Point(8, 8);
			this.newUploadPanel3.Name = "newUploadPanel3";
			this.newUploadPanel3.Size = new System.Drawing.Size(446, 294);
			this.newUploadPanel3.TabIndex = 2;
			// 
			// buttonBack
			// 
			this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonBack.Location = new System.Drawing.Point(218, 312);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Size = new System.Drawing.Size(76, 23);
			this.buttonBack.TabIndex = 3;
			this.buttonBack.Text = "< Back";
			this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
			// 
			// buttonNext
			// 
			this.buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonNext.Location = new System.Drawing.Point(298, 312);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(76, 23);
			this.buttonNext.TabIndex = 4;
			this.buttonNext.Text = "Next >";
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(378, 312);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			// 
			// NewUploadForm
			// 
			this.AcceptButton = this.buttonNext;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(462, 344);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.buttonBack);
			this.Controls.Add(this.newUploadPanel3);
			this.Controls.Add(this.newUploadPanel2);
			this.Controls.Add(this.newUploadPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewUploadForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
