/*
 * Asks once whether the user may open an adult category and remembers a yes. DoShow checks the
 * FilterInfo.Seen config flag and shows the modal dialog only when the flag is unset; on Yes it
 * stores and saves the flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// Age notice shown before a category of mostly erotic groups is opened. Once confirmed it is
	/// not asked again until the "seen" flag is reset.
	/// </summary>
	public class FSKInfoForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("FSK Info");

		private Label labelInfo;
		private Button buttonYes;
		private Button buttonNo;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Private, so the dialog is only ever created by DoShow.
		/// </summary>
		private FSKInfoForm()
		{
			InitializeComponent();

			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;
			this.buttonYes.Text = resources.Yes;
			this.buttonNo.Text = resources.No;
			WinUtil.Translate(resources, labelInfo);
			WinUtil.InitColors(this);
		}

		/// <summary>
		/// True when the user confirms the age notice now or did so before.
		/// </summary>
		public static bool DoShow()
		{
			if (AppConfig.Instance.GetBool("FilterInfo.Seen", false))
			{
				return true;
			}
			using (FSKInfoForm f = new FSKInfoForm())
			{
				// Only Yes counts. No, Escape (buttonNo is the CancelButton) and closing the
				// window all return false without storing anything.
				if (f.ShowDialog(ZalraDor.Instance) != DialogResult.Yes)
				{
					return false;
				}
			}
			// The flag is set before Save so the saved config holds it, and later calls return
			// true without showing the dialog.
			AppConfig.Instance.SetFilterInfoSeen(true);
			AppConfig.Instance.Save();
			return true;
		}

		private void FSKInfoForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonYes, buttonNo);
				WinUtil.FixButtons(g, buttonYes, buttonNo);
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
			this.labelInfo = new System.Windows.Forms.Label();
			this.buttonYes = new System.Windows.Forms.Button();
			this.buttonNo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(20, 20);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(360, 64);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.Text = "This category holds content for adults only. Are you of age?";
			// 
			// buttonYes
			// 
			this.buttonYes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.buttonYes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonYes.Location = new System.Drawing.Point(224, 96);
			this.buttonYes.Name = "buttonYes";
			this.buttonYes.Size = new System.Drawing.Size(76, 23);
			this.buttonYes.TabIndex = 1;
			this.buttonYes.Text = "Yes";
			// 
			// buttonNo
			// 
			this.buttonNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.buttonNo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonNo.Location = new System.Drawing.Point(304, 96);
			this.buttonNo.Name = "buttonNo";
			this.buttonNo.Size = new System.Drawing.Size(76, 23);
			this.buttonNo.TabIndex = 2;
			this.buttonNo.Text = "No";
			// 
			// FSKInfoForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonNo;
			this.ClientSize = new System.Drawing.Size(392, 130);
			this.Controls.Add(this.buttonNo);
			this.Controls.Add(this.buttonYes);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FSKInfoForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Adult content";
			this.Load += new System.EventHandler(this.FSKInfoForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
