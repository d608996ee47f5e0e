/*
 * A topmost dialog that counts 60 seconds down, one per timer tick. The label shows the seconds
 * left and the progress bar shows the seconds passed. It ends with Shutdown true when the count
 * runs out or OK is pressed, while Cancel or closing the window leaves it false, so callers read
 * Shutdown rather than relying on DialogResult alone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Counts down before a shutdown. Shutdown is true when the countdown ran out or OK was
	/// pressed, false when the dialog was cancelled or closed.
	/// </summary>
	public class ShutdownCountDownForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("Shutdown Countdown");

		private const int CountDownSeconds = 60;

		private int secondsLeft = CountDownSeconds;
		private bool shutdown = false;

		private Label labelInfo;
		private ProgressBar progressBar;
		private Button buttonOK;
		private Button buttonCancel;
		private Timer timer;

		private System.ComponentModel.IContainer components = null;

		public ShutdownCountDownForm()
		{
			InitializeComponent();

			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;
			WinUtil.InitColors(this);
			// Fills the label and the bar before the first tick, which comes a second after Load
			// starts the timer.
			UpdateInfo();
		}

		public bool Shutdown
		{
			get { return shutdown; }
		}

		private void UpdateInfo()
		{
			labelInfo.Text = resources["info", secondsLeft];
			// The bar's Maximum is CountDownSeconds, so the bar grows as the count drops: with 45
			// seconds left the value is 15.
			progressBar.Value = CountDownSeconds - secondsLeft;
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			secondsLeft--;
			// When the count reaches 0 the dialog closes without a final UpdateInfo, so the label
			// last showed 1 second.
			if (secondsLeft <= 0)
			{
				timer.Stop();
				shutdown = true;
				DialogResult = DialogResult.OK;
				Close();
				return;
			}
			UpdateInfo();
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			timer.Stop();
			shutdown = true;
			Close();
		}

		private void ShutdownCountDownForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, buttonOK, buttonCancel);
			}
			timer.Start();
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
			this.components = new System.ComponentModel.Container();
			this.labelInfo = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(20, 20);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(360, 32);
			this.labelInfo.TabIndex = 0;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(20, 56);
			this.progressBar.Maximum = CountDownSeconds;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(360, 16);
			this.progressBar.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(224, 84);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(76, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(304, 84);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// timer
			// 
			this.timer.Interval = 1000;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// ShutdownCountDownForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(392, 118);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ShutdownCountDownForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Shutdown";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.ShutdownCountDownForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
