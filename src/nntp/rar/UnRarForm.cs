/*
 * Shows the files inside a RAR archive and lets the user extract it or open single entries. On
 * Load, a worker thread lists the archive, sorts the entries and hands them to the table on the UI
 * thread. The locked flag blocks extraction until that list is shown and again while an extraction
 * runs. Extraction is done by UnRarProgressForm, whose Finished callback unlocks the form, keeps
 * or clears destFolder and may delete the archive's volumes. Double-clicking an entry first
 * extracts modally to a suggested folder if nothing has been extracted yet, then opens the local
 * copy together with the other extracted files.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Drawing;
using NntpApp.controls;
using NntpApp.util;
using NntpApp.forms;
using NntpApp.nntp;
using System.Collections.Generic;

namespace NntpApp.nntp.rar {
	public class UnRarForm : Form {
		
		/// <summary>
		/// One table row: the entry's path inside the archive and its unpacked size.
		/// </summary>
		public class RarItem {
			public string Name;
			public long Size;

             public class SortName : DelegateComparer<RarItem> {
                 public override IComparable Get(RarItem rar) {
                     return rar.Name;
                 }
             }

             /// <summary>
             /// Get negates the size, so 500 becomes -500 and 20 becomes -20, and ascending order
             /// on these keys puts the 500-byte entry first; Get2 supplies the name.
             /// </summary>
             public class SortSize : DelegateComparer<RarItem> {
                 public override IComparable Get(RarItem rar) {
                     return -rar.Size;
                 }

                 public override IComparable Get2(RarItem rar) {
                     return rar.Name;
                 }
             }
         }

		private static XResource resources = new XResource("Unrar Form");

		private string sourceFile;
		private string destFolder;
		/// <summary>
		/// The table's current sort column and direction; Sort reads both every time it orders a
		/// list.
		/// </summary>
		private string sort = "name";
		private bool sortDown = true;
		/// <summary>
		/// Set by the extract dialog and cleared at the start of each run, so a delete choice from
		/// an earlier extraction is never reused.
		/// </summary>
		private bool deleteRarFiles;
		/// <summary>
		/// True from construction until the listing is shown, and from the start of an extraction
		/// until ExtractFinished runs; the extract paths return early while it is set.
		/// </summary>
		private bool locked;
		/// <summary>
		/// The same password object is used for listing and is handed to every UnRarProgressForm,
		/// and each successful pass reports to it through OnUncompressSuccess.
		/// </summary>
		private UnRarPassword pwd;

        private TableRarItem tableFiles;
		private XToolbar toolbar;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private XToolbarItem bExtract;
		private XToolbarItem bOpenFolder;

		public UnRarForm(string sourceFile) {
			InitializeComponent();

			this.Icon = ZalraDor.AppIcon;
			this.sourceFile = sourceFile;
			pwd = new UnRarPassword(sourceFile, true);

			Text = UnRarUtil.RemoveExtension(FileNameUtil.GetFilenameWithoutFolder(sourceFile));
			
			InitTable();
			InitToolbar();
			
			WinUtil.InitColors(this);

			Show();
			locked = true;
		}

		private void InitToolbar() {
			bExtract = toolbar.AddItem(resources["bExtract"], Images.DiskBlue, new EventHandler(buttonExtract_Click));
			bOpenFolder = toolbar.AddItem(resources["bOpenFolder"], Images.Folder, new EventHandler(buttonOpenFolder_Click));
			bOpenFolder.Enabled = false;
			
			GraphicsUtil.InitDefaultToolbar(toolbar);
		}

		/// <summary>
		/// Runs on the worker thread started by UnRarForm_Load, so every table update goes through
		/// RunInMainThreadWait.
		/// </summary>
		private void OpenRar() {
			Program.SetLanguage();
			WinUtil.SetBusy(this, true);
			
			// erster Refresh
			List<RarItem> files = new List<RarItem>(); 
			try {
				GetFilesInRar(files);
				Sort(files);

				ThreadUtilWindows.RunInMainThreadWait(this, delegate {
					tableFiles.Items = files;
					tableFiles.Refresh();
				});
			
				WinUtil.SetBusy(this, false);
				locked = false;
			} catch (Exception e) {
				AppLog.Log(e);
				if (IsDisposed) {
					return;
				}
				WinUtil.SetBusy(this, false);
				try {
					ThreadUtilWindows.RunInMainThreadWait(this, delegate {
						Sort(files);
						tableFiles.Items = files;
						tableFiles.Refresh();
					});
				} catch (Exception e2) {
					AppLog.Log(e2);
				}
				ShowErrorMsg(e.Message);
				Close();
			}
		}

		private void ShowErrorMsg(string errMsg) {
			ThreadUtilWindows.RunInMainThreadWait(this, delegate {
				MessageBox.Show(this, resources["error"] + "\n" + errMsg, resources["error_title"], MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			});
		}

		private void InitTable() {
			var c = tableFiles.AddColumn("icon", "", 20);
			c.AddImage(colIcon, 20);
			c.CanSort = false;
			c.CanMove = false;
			c.CanResize = false;

			// The name column takes the table width minus the 100-pixel size column; the designer
			// width of 652 gives 552.
			int nameWidth = tableFiles.Width - 100;
			c = tableFiles.AddColumn("name", "Filename", nameWidth);
			c.AddText(colName);

			c = tableFiles.AddColumn("size", "Size", 100);
			c.AddTextStyle(colSize);
			
			tableFiles.SetSort(sort, sortDown);
			tableFiles.Localize(resources);
            tableFiles.LoadConfig("UnrarForm");
		}

		private Image colIcon(RarItem item) {
			return Images.Get(NntpUtil.GetFileIcon(item.Name));
		}

		private string colName(RarItem item) {
			return item.Name;
		}

		private XTextStyle colSize(RarItem item) {
			return NntpUtil.FormatSizeStyle(item.Size);
		}

		/// <summary>
		/// Opens the archive in list mode, keeps non-directory entries with their unpacked sizes
		/// and skips each entry's data. The archive is closed even when reading throws, and the
		/// password object is told of success only when the whole header list was read.
		/// </summary>
		private void GetFilesInRar(List<RarItem> list) {
			Unrar unrar = new Unrar();
			pwd.AddHandler(unrar);
			unrar.Open(sourceFile, Unrar.OpenMode.List);
			try {
				while (unrar.ReadHeader()) {
					RARFileInfo info = unrar.CurrentFile;
					if (! info.IsDirectory) {
						RarItem item = new RarItem();				
						item.Name = info.FileName;				
						item.Size = info.UnpackedSize;
						list.Add(item);
					}					
					unrar.Skip();
				}
			} finally {
				unrar.Close();
			}
			pwd.OnUncompressSuccess();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.tableFiles = new NntpApp.controls.TableRarItem();
			this.toolbar = new NntpApp.controls.XToolbar();
			this.SuspendLayout();
			// 
			// tableFiles
			// 
			this.tableFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tableFiles.BackColor = System.Drawing.SystemColors.Control;
			this.tableFiles.CanChangeSelection = true;
			this.tableFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.tableFiles.HeaderHeight = 18;
			this.tableFiles.ItemHeight = 16;
			this.tableFiles.Location = new System.Drawing.Point(0, 32);
			this.tableFiles.Name = "tableFiles";
			this.tableFiles.ScrollBarAlwaysVisible = false;
			this.tableFiles.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.tableFiles.Size = new System.Drawing.Size(652, 406);
			this.tableFiles.TabIndex = 0;
			this.tableFiles.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UnRarForm_KeyDown);
			this.tableFiles.Sort += new NntpApp.controls.Table<RarItem>.SortEventHandler(this.tableFiles_Sort);
			this.tableFiles.DoubleClickItem += new NntpApp.controls.Table<RarItem>.ClickItemHandler(this.tableFiles_DoubleClickItem);
			// 
			// toolbar
			// 
			this.toolbar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.toolbar.BackColor = System.Drawing.SystemColors.Control;
			this.toolbar.BoundsSpacing = 2;
			this.toolbar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.toolbar.ItemSpacing = 10;
			this.toolbar.Location = new System.Drawing.Point(0, 0);
			this.toolbar.MarginBottom = 5;
			this.toolbar.MarginLeft = 10;
			this.toolbar.MarginRight = 10;
			this.toolbar.MarginTop = 5;
			this.toolbar.Name = "toolbar";
			this.toolbar.Size = new System.Drawing.Size(652, 32);
			this.toolbar.TabIndex = 1;
			// 
			// UnRarForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(652, 438);
			this.Controls.Add(this.toolbar);
			this.Controls.Add(this.tableFiles);
			this.Name = "UnRarForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "RAR Datei";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UnRarForm_KeyDown);
			this.Load += new System.EventHandler(this.UnRarForm_Load);
			this.Closed += new System.EventHandler(this.UnRarForm_Closed);
			this.ResumeLayout(false);

		}

		private void buttonClose_Click(object sender, System.EventArgs e) {
			Close();
		}
				
		private void tableFiles_Sort(List<RarItem> list, string column, bool down) {
			sort = column;
			sortDown = down;
			Sort(list);
		}

		/// <summary>
		/// Sorts in place by name or size. Any other column name keeps the current order, though
		/// the reversal for sortDown false still applies.
		/// </summary>
		private void Sort(List<RarItem> list) {
			if (sort == "name") list.Sort(new RarItem.SortName()); 
			if (sort == "size") list.Sort(new RarItem.SortSize());
			if (!sortDown) list.Reverse(); // absteigend
		}

		private void buttonExtract_Click(object sender, System.EventArgs e) {
			if (locked) return;
			
			DoExtract(true);
		}

		private void DoExtract(bool ask_folder) {
			DoExtract(ask_folder, false);
		}

		/// <summary>
		/// With ask_folder, the dialog supplies the folder and the delete choice, and cancelling it
		/// returns without locking. Without it, the folder is suggested from the archive and its
		/// entry count. A modal run blocks until the progress form closes, and OpenFile depends on
		/// that.
		/// </summary>
		private void DoExtract(bool ask_folder, bool modal) {
			if (locked) return;
			
			deleteRarFiles = false;
			string folder;
			
			if (ask_folder) {
				using (UnRarExtractForm form = new UnRarExtractForm(sourceFile, tableFiles.Items.Count)) {
					DialogResult result = form.ShowDialog();
					if (result != DialogResult.OK) {
						return;
					}
			
					folder = form.GetDestFolder();
					deleteRarFiles = form.GetDeleteRarFiles();
				}
			} else {		
				folder = UnRarUtil.SuggestFolder(sourceFile, tableFiles.Items.Count);
			}

			UnRarProgressForm dlgProgress = new UnRarProgressForm(sourceFile, folder, modal, pwd);
			destFolder = folder;
			locked = true;
			
			// Finished is raised from the progress form's Dispose, not when its worker ends, so
			// subscribing after the worker has already started still catches it.
			dlgProgress.Finished += new UnRarProgressForm.FinishedDlg(ExtractFinished);

			if (modal) {
				try {
					dlgProgress.ShowDialog(this);
				} finally {
					dlgProgress.Dispose();
				}
			} else {
				dlgProgress.Show();
			}
		}
	
		/// <summary>
		/// A run that did not complete, whether cancelled or failed, clears destFolder, so the next
		/// double-click extracts again.
		/// </summary>
		private void ExtractFinished(bool completed) {
			locked = false;
			
			if (completed) {
				if (deleteRarFiles) {
					DoDeleteRarFiles(sourceFile);
				}

				if (! IsDisposed) {
					SetOpenFolderEnabled(true);
				}
			} else {
				destFolder = null;
			}
		}

		/// <summary>
		/// Only files for which DeleteRecycleBin reports success get the empty-folder check and the
		/// deleted event.
		/// </summary>
		private void DoDeleteRarFiles(string sourceFile) {
			List<string> files = UnRarUtil.GetAllFiles(sourceFile);
			foreach (string file in files) {
				if (FileUtil.DeleteRecycleBin(file)) {
					FileUtil.CheckEmptyFolder(file);
					
					// ZalraDor informieren
					AppEvents.FireFileDeleted(file);
				}
			}
		}

		private void SetOpenFolderEnabled(bool enabled) {
			bOpenFolder.Enabled = enabled;
			toolbar.Invalidate();
		}
		private void UnRarForm_Closed(object sender, System.EventArgs e) {
			Dispose();
		}
 
		private void buttonOpenFolder_Click(object sender, System.EventArgs e) {
			WinUtil.OpenFile(destFolder);
		}

		private void tableFiles_DoubleClickItem(object objItem, int index, string column) {
			OpenFile((RarItem)objItem);
		}

		private void OpenFile(RarItem item) {
			if (item == null) {
				return;
			}
			
			bool wasLocked = locked;
			try {
				// If extraction fails, is cancelled or is skipped because the form is locked,
				// destFolder stays null and nothing is opened.
				if (destFolder == null) {
					DoExtract(false, true);
				}
				if (destFolder == null) {
					return;
				}
				
				string file = GetLocalFile(item.Name);
				if (file == null || ! File.Exists(file)) {
					return;
				}

				// The opener receives every extracted file that exists on disk, not just the one
				// that was clicked.
				List<string> allFiles = GetAllLocalFiles();
				AppCommandsWindows.Instance.OpenFile(file, false, allFiles);
			} catch (Exception) {
			} finally {
				// Clears locked even when extracting or opening throws, unless another run already held it.
				if (! wasLocked) {
					locked = false;
				}
			}
		}

		/// <summary>
		/// Entries whose path falls outside the folder, is missing on disk or throws while being
		/// resolved are left out.
		/// </summary>
		private List<string> GetAllLocalFiles() {
			List<string> all = new List<string>();
			if (destFolder != null) {
				foreach (RarItem item in tableFiles.Items) {
					try {
						string file = GetLocalFile(item.Name);
						if (file != null && File.Exists(file)) {
							all.Add(file);
						}
					} catch {}
				}
			}
			return all;
		}

		/// <summary>
		/// Resolves an entry name against destFolder and rejects paths that leave the base folder,
		/// comparing without regard to case. For example, with destFolder "C:\out\" the base is
		/// "C:\out\", and the name "..\x.txt" resolves to "C:\x.txt", so null is returned. An empty
		/// destFolder resolves against the current directory.
		/// </summary>
		private string GetLocalFile(string name) {
			string folder = destFolder.Length == 0 ? "." : destFolder;
			string baseFolder = Path.GetFullPath(folder);
			if (! baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				baseFolder = Path.GetDirectoryName(baseFolder) ?? baseFolder;
				if (! baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
					baseFolder += Path.DirectorySeparatorChar;
				}
			}
			string file = Path.GetFullPath(destFolder + name);
			if (! file.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase)) {
				return null;
			}
			return file;
		}

		/// <summary>
		/// This handler is attached to both the form and the table, so Escape closes the window
		/// from either one.
		/// </summary>
		private void UnRarForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == Keys.Escape) {
				Close();
			}
		}

		private void UnRarForm_Load(object sender, System.EventArgs e) {
			// Listing runs on its own thread so the window can appear before the archive has been
			// read.
			ThreadUtil.StartThread("OpenRar", new ThreadStart(OpenRar));
		}
	}
}
