/*
 * A dialog that runs an ErrorDiagnosis against three servers and shows each result as a colored
 * bullet line in a scrolling LayoutControl. Load builds the diagnosis, attaches the OnMessage and
 * Finished handlers, registers the servers and starts it. The handlers use Invoke to run the
 * matching underscore methods on the form's thread. OK stays disabled, and the cursor stays
 * AppStarting, until Finished arrives. Closing the form disposes it, and Dispose cancels a
 * diagnosis that is still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;
using NntpApp.util.layout;

namespace NntpApp.nntp.server
{
	public class ErrorDiagnosisForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("Error Diagnosis");

		/// <summary>
		/// Created in Load. Cancelled before it is replaced and again in Dispose.
		/// </summary>
		ErrorDiagnosis errorDiagnosis;

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private LayoutControl layoutControl;
		private System.Windows.Forms.Panel panelFrame;
		private System.Windows.Forms.Button buttonLogFile;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ErrorDiagnosisForm()
		{
			InitializeComponent();

			this.Icon = forms.ZalraDor.AppIcon;
			this.Text = resources.Title;
			// Only buttonLogFile goes through Translate. OK and Cancel take their texts straight
			// from the shared resource properties.
			WinUtil.Translate(resources, new Control[] { this.buttonLogFile });
			buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;

			WinUtil.InitColors(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (errorDiagnosis != null)
				{
					// Cancels the diagnosis so no further callbacks are raised for a form being
					// torn down. The handlers also check IsDisposed.
					errorDiagnosis.Cancel();
				}

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.layoutControl = new NntpApp.util.layout.LayoutControl();
			this.panelFrame = new System.Windows.Forms.Panel();
			this.buttonLogFile = new System.Windows.Forms.Button();
			this.panelFrame.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.Enabled = false;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(460, 364);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(540, 364);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// layoutControl
			// 
			this.layoutControl.AutoScroll = true;
			this.layoutControl.AutoScrollMargin = new System.Drawing.Size(5, 5);
			this.layoutControl.AutoScrollMinSize = new System.Drawing.Size(0, 10);
			this.layoutControl.BackColor = System.Drawing.SystemColors.ControlLight;
			this.layoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutControl.Font = new System.Drawing.Font("Arial", 9.75F);
			this.layoutControl.Location = new System.Drawing.Point(0, 0);
			this.layoutControl.Name = "layoutControl";
			this.layoutControl.Size = new System.Drawing.Size(604, 332);
			this.layoutControl.TabIndex = 2;
			// 
			// panelFrame
			// 
			this.panelFrame.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panelFrame.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelFrame.Controls.Add(this.layoutControl);
			this.panelFrame.Location = new System.Drawing.Point(8, 12);
			this.panelFrame.Name = "panelFrame";
			this.panelFrame.Size = new System.Drawing.Size(608, 336);
			this.panelFrame.TabIndex = 3;
			// 
			// buttonLogFile
			// 
			this.buttonLogFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonLogFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonLogFile.Location = new System.Drawing.Point(8, 364);
			this.buttonLogFile.Name = "buttonLogFile";
			this.buttonLogFile.TabIndex = 4;
			this.buttonLogFile.Text = "Log File";
			this.buttonLogFile.Click += new System.EventHandler(this.buttonLogFile_Click);
			// 
			// ErrorDiagnosisForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(624, 398);
			this.Controls.Add(this.buttonLogFile);
			this.Controls.Add(this.panelFrame);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Cursor = System.Windows.Forms.Cursors.AppStarting;
			this.MaximizeBox = false;
			this.Name = "ErrorDiagnosisForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ErrorDiagnosisForm";
			this.Load += new System.EventHandler(this.ErrorDiagnosisForm_Load);
			this.Closed += new System.EventHandler(this.ErrorDiagnosisForm_Closed);
			this.panelFrame.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		void ErrorDiagnosisForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				// Button sizes are fixed against a Graphics from this form, which the using block
				// releases.
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, new Button[] { buttonOK, buttonCancel });
				WinUtil.FixButtons(g, new Button[] { buttonLogFile });
			}

			List<Element> elements = new List<Element>();
			// Starts the content with a 10,10 margin and 10 of vertical space, so the first
			// message line does not touch the frame.
			elements.Add(new ElMargin(10, 10));
			elements.Add(new ElVSpace(10));
			layoutControl.AddElements(elements);

			// Guards against a second Load leaving an earlier diagnosis running.
			if (errorDiagnosis != null)
			{
				errorDiagnosis.Cancel();
			}


			errorDiagnosis = new ErrorDiagnosis();
			errorDiagnosis.OnMessage += new ErrorDiagnosis.MessageDlg(errorDiagnosis_OnMessage);
			errorDiagnosis.Finished += new ErrorDiagnosis.FinishedDlg(errorDiagnosis_Finished);

			string host;
			int port;
			// The first test target is the RPC search server, looked up from settings. The news
			// and web hosts follow, and only the web host is added with false.
			ZalraDorSettings.GetRpcServerForType(RpcClient.ServerType.Search, out host, out port);
			errorDiagnosis.AddTestServer(host, port, true);
			errorDiagnosis.AddTestServer(ZalraDorSettings.GetHost("news.server.example"), 119, true);
			errorDiagnosis.AddTestServer(ZalraDorSettings.GetHost("www.server.example"), 80, false);

			// Handlers are attached before Start so that the earliest messages reach the form.
			errorDiagnosis.Start();
		}

		void ErrorDiagnosisForm_Closed(object sender, EventArgs e)
		{
			// Disposing here runs the Dispose override, which cancels the diagnosis.
			Dispose();
		}

		void errorDiagnosis_OnMessage(ErrorDiagnosisMessage msg)
		{
			try
			{
				// Invoke blocks the caller until _OnMessage has run on the form's thread. If the
				// form is disposed between the check and the call, the resulting exception is
				// swallowed.
				if (!this.IsDisposed)
					this.Invoke(new ErrorDiagnosis.MessageDlg(_OnMessage), new object[] { msg });
			}
			catch (Exception)
			{
			}
		}

		void errorDiagnosis_Finished()
		{
			try
			{
				if (!this.IsDisposed)
					this.Invoke(new ErrorDiagnosis.FinishedDlg(_Finished));
			}
			catch (Exception)
			{
			}
		}

		void _OnMessage(ErrorDiagnosisMessage msg)
		{
			try
			{
				// One message becomes a space, an optional bullet, a margin of 23 that indents the
				// text, the text itself, the margin end, a newline and 8 of vertical space.
				List<Element> el = new List<Element>();

				el.Add(new ElText(layoutControl.Font, " "));

				Image errorTypeImg = GetErrorTypeImage(msg.ErrorType);
				if (errorTypeImg != null)
				{
					ElImage i = new ElImage(errorTypeImg, false, 4);
					i.VAlign = VAlignEnum.TextBottom;
					el.Add(i);
				}

				ElMargin m = new ElMargin(23, 0);
				el.Add(m);

				ElText t = new ElText(layoutControl.Font, msg.Text);
				// Sets the plain-text form of the line. For example, the message "Connected" gives
				// "- Connected" followed by a blank line.
				t.ToTextStr = "- " + msg.Text + "\r\n\r\n";
				el.Add(t);

				el.Add(new ElMarginEnd(m));
				el.Add(new ElNewLine());
				el.Add(new ElVSpace(8));

				layoutControl.AddElements(el);
			}
			catch (Exception)
			{
			}
		}

		private Image GetErrorTypeImage(ErrorType errorType)
		{
			//ok, warning, error, info

			if (errorType == ErrorType.Error)
				return Images.BulletRed;

			if (errorType == ErrorType.Info)
				return Images.BulletBlue;

			if (errorType == ErrorType.Ok)
				return Images.BulletGreen;

			if (errorType == ErrorType.Warning)
				return Images.BulletYellow;

			// Any ErrorType not matched above also gets the red bullet.
			return Images.BulletRed;
		}

		void _Finished()
		{
			try
			{
				this.Cursor = Cursors.Default;
				WinUtil.SetBusy(this, false);
				// OK becomes usable only once the diagnosis has finished. The 20 of space added
				// below ends the list.
				buttonOK.Enabled = true;

				List<Element> el = new List<Element>();
				el.Add(new ElVSpace(20));
				layoutControl.AddElements(el);

			}
			catch (Exception)
			{
			}
		}

		#region Dialog

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void buttonLogFile_Click(object sender, EventArgs e)
		{
			// Opens log.txt in the configuration folder given by Program.CfgPath.
			WinUtil.OpenFile(Path.Combine(NntpApp.Program.CfgPath, "log.txt"));
		}
		#endregion
	}
}
