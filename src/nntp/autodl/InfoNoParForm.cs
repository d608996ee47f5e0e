/*
 * Shows a one-off notice dialog. DoShow returns at once when the "Ignore.NoParFiles" setting is
 * true. Otherwise it shows the dialog modally over the main window. If the checkbox was ticked, it
 * stores that setting and saves the configuration, so later calls skip the dialog. The constructor
 * replaces the designer texts with localized resources.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.autodl
{
	public class InfoNoParForm : System.Windows.Forms.Form
	{
		private static XResource resources = new XResource("Info No Par");

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.CheckBox checkBoxIgnore;
		private System.Windows.Forms.Label labelInfo;
		private System.ComponentModel.Container components;

		private InfoNoParForm()
		{
			InitializeComponent();
			Text = resources.Title;
			// Each "$" in the resource text becomes a blank line, so one resource string can hold
			// two paragraphs.
			labelInfo.Text = resources["labelInfo"].Replace("$", "\n\n");
			WinUtil.Translate(resources, checkBoxIgnore);
			buttonOK.Text = resources.OK;
			WinUtil.InitColors(this);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(InfoNoParForm));
			this.buttonOK = new System.Windows.Forms.Button();
			this.checkBoxIgnore = new System.Windows.Forms.CheckBox();
			this.labelInfo = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(330, 146);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			// 
			// checkBoxIgnore
			// 
			this.checkBoxIgnore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkBoxIgnore.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxIgnore.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxIgnore.Location = new System.Drawing.Point(16, 144);
			this.checkBoxIgnore.Name = "checkBoxIgnore";
			this.checkBoxIgnore.Size = new System.Drawing.Size(272, 24);
			this.checkBoxIgnore.TabIndex = 8;
			this.checkBoxIgnore.Text = "Diese Meldung nicht mehr anzeigen.";
			// 
			// labelInfo
			// 
			this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.labelInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelInfo.Location = new System.Drawing.Point(8, 16);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(394, 104);
			this.labelInfo.TabIndex = 5;
			this.labelInfo.Text = "Der Download Wizard kann nicht gestartet werden, da die Dateigruppe keine PAR-Date" +
				"ien enthält.$$Wählen Sie bitte manuell aus, welche Dateien heruntergeladen werde" +
				"n sollen. ";
			// 
			// InfoNoParForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(418, 184);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.checkBoxIgnore);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InfoNoParForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Download Wizard";
			this.Load += new System.EventHandler(this.InfoNoParForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Utility methods

		public static void DoShow()
		{
			if (IsIgnored())
				return;

			using (InfoNoParForm dlg = new InfoNoParForm())
			{
				dlg.ShowDialog(ZalraDor.Instance);
				// The checkbox is read after ShowDialog returns but inside the using block, so the
				// form is not yet disposed.
				if (dlg.checkBoxIgnore.Checked)
				{
					AppConfig.Instance.SetBool("Ignore.NoParFiles", true);
					AppConfig.Instance.Save();
				}
			}
		}

		public static bool IsIgnored()
		{
			return AppConfig.Instance.GetBool("Ignore.NoParFiles", false);
		}
		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void InfoNoParForm_Load(object sender, System.EventArgs e)
		{
			using (Graphics graphics = CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, null);
				WinUtil.FixButtons(graphics, buttonOK);
			}
		}
	}
}
