/*
 * Extracts a whole RAR archive into a folder on a worker thread while a dialog shows the current
 * file and percentage. The worker starts in the constructor, updates the controls through
 * UI-thread calls, shows any error, reports success to the password object and then closes the
 * form. Cancel marks the run as canceled and aborts the worker. Finished is raised once, from
 * Dispose, with the completion flag. Non-modal instances dispose themselves when closed; for modal
 * ones the caller does it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using NntpApp.forms;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.controls;

namespace NntpApp.nntp.rar {
	public class UnRarProgressForm : System.Windows.Forms.Form {
		private static XResource resources = new XResource("Unrar Progress Form");

		public delegate void FinishedDlg(bool completed);
		public event FinishedDlg Finished;

		private string sourceFile;
		private string destFolder;
		private bool isModal;
		private Thread thread;
		/// <summary>
		/// Set only when every header was extracted without a cancel; HasCompleted returns it and
		/// it is passed to Finished.
		/// </summary>
		private bool completed;
		private bool canceled;

		private string last_name;
		private int last_percent;
		/// <summary>
		/// Keeps Finished from firing more than once if Dispose runs again.
		/// </summary>
		private bool FiredFinished;
		private UnRarPassword pwd;

		private System.Windows.Forms.ProgressBar progressBar; 
		private System.Windows.Forms.Label labelStatus; 
		private System.Windows.Forms.Button buttonCancel; 
		private System.ComponentModel.Container components = null;

		public UnRarProgressForm(string sourceFile, string destFolder, bool isModal, UnRarPassword pwd) {
			InitializeComponent();
			this.sourceFile = sourceFile;
			this.destFolder = destFolder;
			this.isModal = isModal;
			this.pwd = pwd;
			
			// The worker starts at once, so the progress callback can run before the window is
			// shown. The handle is made first, so its calls to this thread wait until then.
			CreateHandle();
			thread = ThreadUtil.StartThread("Unrar", new ThreadStart(UnRar));
			
			Text = resources["title"];
			buttonCancel.Text = resources["cancel"];
			
			WinUtil.InitColors(this);
		}

		public bool HasCompleted() {
			return completed;
		}

		private void UnRar() {
			Unrar unrar = new Unrar();
			unrar.ExtractionProgress += new ExtractionProgressHandler(unrar_ExtractionProgress);
			pwd.AddHandler(unrar);
			try {
				unrar.Open(sourceFile, Unrar.OpenMode.Extract);
				try {
					unrar.DestinationPath = destFolder;
					while (unrar.ReadHeader()) {
						unrar.Extract();
					}

					if (! canceled) {
						completed = true;
					}
				} finally {
					try { unrar.Close(); } catch (Exception) {}
					try { unrar.Dispose(); } catch (Exception) {}
					// Cleared so a later Cancel does not try to abort a thread that has already
					// finished.
					thread = null;
				}
			} catch (Exception e) {
				// The error message is not shown if the user cancelled or the form is already
				// gone.
				try {
					ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, delegate {
						if (! canceled && ! IsDisposed) {
							MessageBox.Show(this, resources["err"] + "\n" + e.Message, resources["err_title"], MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					
					});
				} catch (Exception e2) {
					AppLog.Log(e2);
				}
			}
			
			if (completed && !canceled) {
				pwd.OnUncompressSuccess();
			}
			
			// Closing goes through Invoke because the form belongs to the UI thread; for a
			// non-modal form, closing leads to Dispose and so to Finished.
			try {
				if (! IsDisposed) {
					Invoke(new ThreadStart(TryClose));
				}
			} catch (Exception e) {
				AppLog.Log(e);
			}
		}

		private void TryClose() {
			try {
				if (! IsDisposed) {
					Close();
				}
			} catch (Exception) {}
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				// fire if has not been done yet
				FireFinished();
				
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			ResourceManager resources = new System.Resources.ResourceManager(typeof(UnRarProgressForm));
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.labelStatus = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.progressBar.Location = new System.Drawing.Point(16, 56);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(416, 23);
			this.progressBar.TabIndex = 0;
			// 
			// labelStatus
			// 
			this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelStatus.Location = new System.Drawing.Point(16, 16);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(424, 32);
			this.labelStatus.TabIndex = 1;
			this.labelStatus.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.labelStatus.UseMnemonic = false;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonCancel.Location = new System.Drawing.Point(356, 88);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Abbrechen";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// UnRarProgressForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(450, 118);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.progressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "UnRarProgressForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "RAR Datei entpacken";
			this.Load += new System.EventHandler(this.UnRarProgressForm_Load);
			this.Closed += new System.EventHandler(this.UnRarProgressForm_Closed);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Runs on the worker thread; setting ContinueOperation to false stops extraction once the
		/// form is disposed. The percent is truncated and then clamped to 0–100, so 103.7 becomes
		/// 103 and then 100. The UI is updated only when the percent or the file name changes.
		/// </summary>
		private void unrar_ExtractionProgress(object sender, ExtractionProgressEventArgs e) {
			if (IsDisposed) {
				e.ContinueOperation = false;
				return;
			}
			
			int percent = (int)e.PercentComplete;
			if (percent < 0) percent = 0;
			if (percent > 100) percent = 100;
			string name = e.FileName;
			
			if (percent != last_percent || name != last_name) {
				ThreadUtilWindows.RunInMainThreadWait(this, delegate {
					progressBar.Value = percent;
					labelStatus.Text = resources["status_file"] + " " + name;
	
					last_name = name;
					last_percent = percent;
				});
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e) {
			Cancel();
		}

		private void Cancel() {
			// The lock and the canceled flag turn every Cancel after the first into a no-op.
			lock (this) {
				if (canceled) return;
				canceled = true;

				try {
					if (thread != null) {
						thread.Abort();
					}
				} catch {}
				
				if (! IsDisposed && Visible) {
					Close();
				}
			}
		}

		private void FireFinished() {
			if (! FiredFinished) {
				FiredFinished = true;
				if (Finished != null) {
					Finished(completed);
				}
			}
		}

		/// <summary>
		/// A modal instance is left for its caller to dispose, as UnRarForm does after ShowDialog.
		/// </summary>
		private void UnRarProgressForm_Closed(object sender, System.EventArgs e) {
			if (! isModal) {
				Dispose();
			}
		}

		private void UnRarProgressForm_Load(object sender, System.EventArgs e) {
			using (Graphics g = CreateGraphics()) {
				// buttons fixen
				WinUtil.FixButtons(g, new Button[] {buttonCancel});
			}
		}
	}
}
