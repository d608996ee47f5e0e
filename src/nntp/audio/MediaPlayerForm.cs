/*
 * Shows a window hosting an ActiveX media player that plays a given URL and uses the title as the
 * window caption. The constructor restores position and size from AppConfig under the AudioPlayer
 * keys. Every Move or Resize goes through SaveWindowPosition into a DelayedTask built with 1000,
 * which later calls _SaveWindowPosition to write the four values and save the config. The static
 * Instance points at the last constructed form and is cleared on dispose.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.nntp.audio {
	public class MediaPlayerForm : System.Windows.Forms.Form {

    public static MediaPlayerForm Instance;
		DelayedTask delayedSavePosition;
		private System.ComponentModel.Container components;
		private AxWMPLib.AxWindowsMediaPlayer windowsMediaPlayer;

		public MediaPlayerForm() {
			this.Text = "";

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The task is created before LoadWindowPosition, so the Move and Resize raised by
			// restoring the stored bounds reach a ready task.
			delayedSavePosition = new DelayedTask(1000, new ThreadStart(_SaveWindowPosition));
			LoadWindowPosition();
			Instance = this;
			Icon = ZalraDor.Instance.Icon;

			WinUtil.InitColors(this);
		}
		public void Play(string url, string title) {
			windowsMediaPlayer.URL = url;
			SetFileInfo(title);
		}
		public void StopPlaying() {
			windowsMediaPlayer.Ctlcontrols.stop();
		}
		public void SetFileInfo(string title) {
			this.Text = title;
		}

		/// <summary>
		/// Each lookup falls back to the current value, so a missing key keeps the designer bounds;
		/// an exception leaves the form where it was.
		/// </summary>
		private void LoadWindowPosition() {
			try {
				Location = new Point(
					AppConfig.Instance.GetInt("AudioPlayer.X", Location.X),
					AppConfig.Instance.GetInt("AudioPlayer.Y", Location.Y));
				Size = new Size(
					AppConfig.Instance.GetInt("AudioPlayer.W", Width),
					AppConfig.Instance.GetInt("AudioPlayer.H", Height));
			}
			catch(Exception) {
			}
		}
		/// <summary>
		/// The null check covers an event that arrives before the constructor has built the task,
		/// and any exception from Run is dropped.
		/// </summary>
		private void SaveWindowPosition() {
			try {
	      if (delayedSavePosition != null) delayedSavePosition.Run();
      } catch (Exception) {}
		}
		private void _SaveWindowPosition() {
			try {
  			// The delayed call can run after the form has been closed, when its bounds no longer
  			// matter.
  			if (this.IsDisposed) return;
				AppConfig.Instance.Set("AudioPlayer.X", Location.X);
				AppConfig.Instance.Set("AudioPlayer.Y", Location.Y);
				AppConfig.Instance.Set("AudioPlayer.W", Width);
				AppConfig.Instance.Set("AudioPlayer.H", Height);
				AppConfig.Instance.Save();
			} catch {}
		}
		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if(disposing) {
				// Cleared so code reaching through Instance does not get a disposed form.
				Instance = null;
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MediaPlayerForm));
			this.windowsMediaPlayer = new AxWMPLib.AxWindowsMediaPlayer();
			((System.ComponentModel.ISupportInitialize)(this.windowsMediaPlayer)).BeginInit();
			this.SuspendLayout();
			// 
			// windowsMediaPlayer
			// 
			this.windowsMediaPlayer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.windowsMediaPlayer.Enabled = true;
			this.windowsMediaPlayer.Location = new System.Drawing.Point(0, 0);
			this.windowsMediaPlayer.Name = "windowsMediaPlayer";
			this.windowsMediaPlayer.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("windowsMediaPlayer.OcxState")));
			this.windowsMediaPlayer.Size = new System.Drawing.Size(400, 182);
			this.windowsMediaPlayer.TabIndex = 0;
			// 
			// MediaPlayerForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(400, 182);
			this.Controls.Add(this.windowsMediaPlayer);
			this.Name = "MediaPlayerForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Resize += new System.EventHandler(this.MediaPlayerForm_Resize);
			this.Move += new System.EventHandler(this.MediaPlayerForm_Move);
			((System.ComponentModel.ISupportInitialize)(this.windowsMediaPlayer)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		private void MediaPlayerForm_Move(object sender, System.EventArgs e) {
			SaveWindowPosition();
		}
		private void MediaPlayerForm_Resize(object sender, System.EventArgs e) {
			SaveWindowPosition();
		}
	}
}
