using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Zusammenfassung für AboutDialog.
	/// </summary>
	public class InfoAboutForm : Form
	{
        private static XResource resources = new XResource("About Dialog");

        private System.Windows.Forms.Button buttonOK;
        private PictureBox pictureBox1;
        private Label labelVersion;
        private Label label1;
        private LinkLabel linkEMail;

		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public InfoAboutForm()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

            this.Text = nntp.server.Partner.Instance.GetAppName();
            // The version is passed as an argument to the "version" resource entry, so the
            // translation decides where it appears in the label text.
            this.labelVersion.Text = resources["version", nntp.server.Partner.Instance.GetVersion()];
            buttonOK.Text = resources.OK;
            this.Icon = ZalraDor.AppIcon;
            WinUtil.InitColors(this);
		}

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung - 
		/// der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoAboutForm));
			this.buttonOK = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.labelVersion = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.linkEMail = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(368, 200);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(72, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(248, 72);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// labelVersion
			// 
			this.labelVersion.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelVersion.Location = new System.Drawing.Point(20, 72);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(112, 23);
			this.labelVersion.TabIndex = 5;
			this.labelVersion.Text = "Version";
			// 
			// label1
			// 
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(20, 176);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 23);
			this.label1.TabIndex = 6;
			this.label1.Text = "Copyright Elreren Ltd.";
			// 
			// linkEMail
			// 
			this.linkEMail.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.linkEMail.LinkArea = new System.Windows.Forms.LinkArea(0, 7);
			this.linkEMail.LinkColor = System.Drawing.Color.DarkBlue;
			this.linkEMail.Location = new System.Drawing.Point(20, 200);
			this.linkEMail.Name = "linkEMail";
			this.linkEMail.Size = new System.Drawing.Size(136, 23);
			this.linkEMail.TabIndex = 7;
			this.linkEMail.TabStop = true;
			this.linkEMail.Text = "Support";
			this.linkEMail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkEMail_LinkClicked);
			// 
			// InfoAboutForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(450, 232);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.linkEMail);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InfoAboutForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ZalraDor";
			this.Click += new System.EventHandler(this.InfoAboutForm_Click);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.InfoAboutForm_KeyDown);
			this.Load += new System.EventHandler(this.InfoAboutForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

        private void linkEMail_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            WinUtil.OpenURL(Settings.UrlSupport);
        }

        /// <summary>
        /// Fires only for clicks on the form's own surface, not on child controls such as the
        /// picture or labels.
        /// </summary>
        private void InfoAboutForm_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Escape is also covered because CancelButton is buttonOK. This handler is a second path
        /// that runs when the form itself receives the key.
        /// </summary>
        private void InfoAboutForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Adjusts the OK button's size after layout, using a Graphics that is released right away.
        /// </summary>
        private void InfoAboutForm_Load(object sender, System.EventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                WinUtil.FixOKCancel(this, buttonOK, null);
                WinUtil.FixButtons(g, buttonOK);
            }
        }
	}
}
