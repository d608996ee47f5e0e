/*
 * Modal notice shown when a file cannot be played; it offers a download link for a player and a
 * checkbox to stop showing the notice. DoShow returns false when the ignore setting applies or the
 * player is already installed. Otherwise it runs _DoShow on the main form's thread and returns
 * true. _DoShow saves the checkbox choice to AppConfig. LateInitializeComponent replaces the
 * designer's texts with localized resources.
 */
using System;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.audio
{
	public class InfoVLCForm: Form
	{
		private static XResource resources = new XResource ("VLC Info");

		private Label labelInfo;
		private LinkLabel linkLabelVLC;
		private Button buttonOK;
		private CheckBox checkBoxIgnore;
		private System.ComponentModel.Container components = null;

		//=============================== Init ================================

		private InfoVLCForm()
		{
			InitializeComponent();
			// Must run after InitializeComponent, because it overwrites the texts the designer
			// sets.
			LateInitializeComponent();
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose (disposing);
		}

		private void InitializeComponent()
		{
			this.labelInfo = new System.Windows.Forms.Label();
			this.linkLabelVLC = new System.Windows.Forms.LinkLabel();
			this.buttonOK = new System.Windows.Forms.Button();
			this.checkBoxIgnore = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.labelInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelInfo.Location = new System.Drawing.Point(16, 16);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(402, 72);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.Text = "Diese Datei kann leider nicht wiedergeben werden.$Die Installation des VLC Media Players ermöglicht das Abspielen und die Vorschau (Streaming) von Musik und Videos. ";
			// 
			// linkLabelVLC
			// 
			this.linkLabelVLC.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.linkLabelVLC.LinkArea = new System.Windows.Forms.LinkArea(0, 33);
			this.linkLabelVLC.LinkColor = System.Drawing.Color.DarkBlue;
			this.linkLabelVLC.Location = new System.Drawing.Point(16, 104);
			this.linkLabelVLC.Name = "linkLabelVLC";
			this.linkLabelVLC.Size = new System.Drawing.Size(392, 23);
			this.linkLabelVLC.TabIndex = 1;
			this.linkLabelVLC.TabStop = true;
			this.linkLabelVLC.Text = "VLC Media Player downloaden";
			this.linkLabelVLC.UseCompatibleTextRendering = true;
			this.linkLabelVLC.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelVLC_LinkClicked);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(346, 144);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// checkBoxIgnore
			// 
			this.checkBoxIgnore.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkBoxIgnore.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxIgnore.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxIgnore.Location = new System.Drawing.Point(16, 144);
			this.checkBoxIgnore.Name = "checkBoxIgnore";
			this.checkBoxIgnore.Size = new System.Drawing.Size(312, 24);
			this.checkBoxIgnore.TabIndex = 4;
			this.checkBoxIgnore.Text = "Diese Meldung nicht mehr anzeigen.";
			// 
			// InfoVLCForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(434, 176);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.checkBoxIgnore);
			this.Controls.Add(this.linkLabelVLC);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InfoVLCForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Vorschau";
			this.Load += new System.EventHandler(this.InfoVLCForm_Load);
			this.ResumeLayout(false);

		}


		private void LateInitializeComponent()
		{
			Icon = ZalraDor.Instance.Icon;
			Text = resources.Title;

			labelInfo.Text = resources["labelInfo"].Replace("$", "\n");

			WinUtil.Translate(resources, checkBoxIgnore);
			buttonOK.Text = resources.OK;

			linkLabelVLC.Text = resources["download"];
			linkLabelVLC.LinkArea = new LinkArea(0, linkLabelVLC.Text.Length);

			WinUtil.InitColors(this);
		}


		//=============================== Misc ================================

		public static bool IsIgnored ()
		{
			return AppConfig.Instance.GetBool ("Ignore.NoVLCPlayer.a", false);
		}


		public static bool DoShow ()
		{
			return DoShow (true);
		}


		public static bool DoShow (bool useIgnoredFlag)
		{
			try {
				// DoShow(false) ignores the stored setting but still returns false when the player
				// is installed.
				if (IsIgnored() && useIgnoredFlag)
					return false;
				if (PlayerWindows.VLCPlayerInstalled())
					return false;

				// Invoke runs the dialog on the thread owning ZalraDor.Instance, so callers on
				// worker threads are safe; it returns only after the dialog closes.
				ZalraDor.Instance.Invoke (new System.Threading.ThreadStart(_DoShow));
				return true;
			} catch {
				// ignore
				return false;
			}
		}


		private static void _DoShow()
		{
			try {
				using (InfoVLCForm form = new InfoVLCForm()) {
					form.ShowDialog (ZalraDor.Instance);
					// Saved at once, so the choice lasts across restarts.
					if (form.checkBoxIgnore.Checked) {
						AppConfig.Instance.SetBool ("Ignore.NoVLCPlayer.a", true);
						AppConfig.Instance.Save();
					}
				}
			} catch {
				// ignore
			}
		}


		//======================== Events & Callbacks =========================

		private void linkLabelVLC_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			NntpApp.nntp.AppCommandsWindows.Instance.DownloadVLCPlayer();
		}


		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}


		private void InfoVLCForm_Load(object sender, EventArgs e)
		{
			using (System.Drawing.Graphics graphics = CreateGraphics()) {
				// Layout is adjusted on Load, once the form has a graphics context for measuring
				// the button.
				WinUtil.FixOKCancel (this, buttonOK, null);
				WinUtil.FixButtons (graphics, buttonOK);
			}
		}
	}
}
