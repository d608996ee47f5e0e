 /*
  * Modal notice with two links that start player downloads, plus a checkbox that suppresses it for
  * good. DoShow returns at once if the "Ignore.Playlist" flag is set. Otherwise it runs _DoShow on
  * the main form's thread, which shows the dialog and saves the flag if the box was ticked.
  */
 using System;
 using System.Drawing;
 using System.ComponentModel;
 using System.Threading;
 using System.Windows.Forms;

 using NntpApp.util;

 namespace NntpApp.nntp.audio
 {
	public class InfoPlaylistForm : Form
	{
		private static XResource resources = new XResource("Playlist Info");

		private Label labelInfo;
		private LinkLabel linkLabelVLC;
		private Button buttonOK;
		private System.Windows.Forms.CheckBox checkBoxIgnore;
		private LinkLabel linkLabelWinAmp;
		private System.ComponentModel.Container components = null;

		private InfoPlaylistForm()
		{
			InitializeComponent();

			Text = resources.Title;

			// A '$' in the resource text marks a line break.
			labelInfo.Text = resources["labelInfo"].Replace("$", "\n");

			WinUtil.Translate(resources, new Control[] { checkBoxIgnore });

			buttonOK.Text = resources.OK;

			WinUtil.InitColors(this);

			// Needs the main form instance to exist, or construction throws and _DoShow swallows
			// it.
			this.Icon = NntpApp.forms.ZalraDor.Instance.Icon;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelInfo = new System.Windows.Forms.Label();
			this.linkLabelVLC = new System.Windows.Forms.LinkLabel();
			this.buttonOK = new System.Windows.Forms.Button();
			this.checkBoxIgnore = new System.Windows.Forms.CheckBox();
			this.linkLabelWinAmp = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.labelInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelInfo.Location = new System.Drawing.Point(16, 16);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(370, 48);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.Text = "Es ist leider keine Anwendung installiert welche Playlisten (.pls) unterstützt. S" +
				"ie können dafür eins der folgenden Programme installieren:";
			// 
			// linkLabelVLC
			// 
			this.linkLabelVLC.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.linkLabelVLC.LinkArea = new System.Windows.Forms.LinkArea(0, 33);
			this.linkLabelVLC.LinkBehavior = System.Windows.Forms.LinkBehavior.SystemDefault;
			this.linkLabelVLC.LinkColor = System.Drawing.Color.DarkBlue;
			this.linkLabelVLC.Location = new System.Drawing.Point(16, 88);
			this.linkLabelVLC.Name = "linkLabelVLC";
			this.linkLabelVLC.Size = new System.Drawing.Size(376, 23);
			this.linkLabelVLC.TabIndex = 1;
			this.linkLabelVLC.Text = "VLC Media Player";
			this.linkLabelVLC.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelVLC_LinkClicked);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(314, 128);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// checkBoxIgnore
			// 
			this.checkBoxIgnore.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.checkBoxIgnore.Checked = false;
			this.checkBoxIgnore.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.checkBoxIgnore.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxIgnore.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxIgnore.Location = new System.Drawing.Point(16, 128);
			this.checkBoxIgnore.Name = "checkBoxIgnore";
			this.checkBoxIgnore.Size = new System.Drawing.Size(312, 24);
			this.checkBoxIgnore.TabIndex = 4;
			this.checkBoxIgnore.Text = "Diese Meldung nicht mehr anzeigen.";
			// 
			// linkLabelWinAmp
			// 
			this.linkLabelWinAmp.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.linkLabelWinAmp.LinkArea = new System.Windows.Forms.LinkArea(0, 6);
			this.linkLabelWinAmp.LinkBehavior = System.Windows.Forms.LinkBehavior.SystemDefault;
			this.linkLabelWinAmp.LinkColor = System.Drawing.Color.DarkBlue;
			this.linkLabelWinAmp.Location = new System.Drawing.Point(16, 64);
			this.linkLabelWinAmp.Name = "linkLabelWinAmp";
			this.linkLabelWinAmp.Size = new System.Drawing.Size(376, 23);
			this.linkLabelWinAmp.TabIndex = 3;
			this.linkLabelWinAmp.Text = "WinAmp";
			this.linkLabelWinAmp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelWinAmp_LinkClicked);
			// 
			// InfoPlaylistForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(402, 160);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.linkLabelWinAmp);
			this.Controls.Add(this.checkBoxIgnore);
			this.Controls.Add(this.linkLabelVLC);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InfoPlaylistForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Playlisten";
			this.Load += new System.EventHandler(this.InfoPlaylistForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		public static void DoShow()
		{
			try 
			{
				if (AppConfig.Instance.GetBool("Ignore.Playlist", false)) {
					return;
				}

				// Control.Invoke runs _DoShow on the main form's thread and blocks until the
				// dialog has closed.
				NntpApp.forms.ZalraDor.Instance.Invoke(new ThreadStart(_DoShow));
			}
			catch {}
		}

		private static void _DoShow()
		{
			try 
			{
				using (InfoPlaylistForm dlg = new InfoPlaylistForm()) {
					dlg.ShowDialog(NntpApp.forms.ZalraDor.Instance);
					
					// The checkbox is read after ShowDialog returns but before the using block
					// disposes the form.
					if (dlg.checkBoxIgnore.Checked) {
						AppConfig.Instance.SetBool("Ignore.Playlist", true);
						AppConfig.Instance.Save();
					}		
				}
			}
			catch {}
		}


		private void linkLabelWinAmp_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			NntpApp.nntp.AppCommandsWindows.Instance.DownloadWinAmp();
		}

		private void linkLabelVLC_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			NntpApp.nntp.AppCommandsWindows.Instance.DownloadVLCPlayer();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void InfoPlaylistForm_Load(object sender, System.EventArgs e)
		{
			// CreateGraphics needs the window handle, which exists once Load fires.
			using (Graphics g = this.CreateGraphics()) {
				WinUtil.FixOKCancel(this, buttonOK, null);
				WinUtil.FixButtons(g, new Button[] { buttonOK });
			}
		}
	}
}
