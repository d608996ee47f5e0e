/*
 * Shows a table of the files covered by a PAR1, PAR2 or other verify file and lets the user
 * repair, extract, locate or download them. The constructor picks a ParRepair implementation by
 * file type and subscribes to its progress and status events and to app-wide download events. On
 * load, one background thread runs the scan loop. Worker-side callbacks only store state under
 * lock(this) and schedule ShowProgress, which copies that state on the UI side and rebuilds the
 * table and buttons. The form itself is the monitor: the worker waits on it, and downloads, folder
 * changes, the repair button and disposal pulse it awake.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.autodl;
using NntpApp.nntp.rar;
using NntpApp.nntp.verify;
using NntpApp.task;
using NntpApp.util;

namespace NntpApp.par {
	public class Par2RepairForm : Form {
		private static XResource resources = new XResource("PAR Form");

		private List<Article> articles;
		private ParRepair repair;
		private string file;
		private string fileBasename;
		private DelayedTask delayUpdateProgress;

		/// <summary>
		/// Set by repair_StatusChanged and cleared by ShowProgress; the table, info text and
		/// buttons are refreshed only while it is true.
		/// </summary>
		private bool statusChanged;
		private RepairStatus repairStatus;
		private string progressTitle;
		private int progressPercent;
		private long neededRepairBytes;
		/// <summary>
		/// The latest file list handed over from the worker. ShowProgress sets it to null after
		/// taking it, so the table is rebuilt once per accepted list.
		/// </summary>
		private List<FileDescription> fileDescriptions;

		/// <summary>
		/// Count of the last accepted list. Starting at -1 means the first list is accepted
		/// whatever its size, including an empty one.
		/// </summary>
		private int oldFileDescriptionsCount = -1;

		private bool threadStarted;
		/// <summary>
		/// These flags are written on other threads and read by the worker loop in Run. cancel also
		/// stops every step of the progress path.
		/// </summary>
		private volatile bool cancel;
		private volatile bool startRepair;
		private volatile bool quickScan;
		/// <summary>
		/// Set when the user starts a repair, so a later Repaired status is shown with the Finished
		/// text.
		/// </summary>
		private bool didRepair;
		/// <summary>
		/// True when the file is neither PAR1 nor PAR2. In that case repair stays null and Run
		/// takes the RunOtherVerifyFile path.
		/// </summary>
		private bool isOtherVerifyFile;

		/// <summary>
		/// Paths reported by FileDownloaded, guarded by lock(this); GetNewFiles swaps in an empty
		/// list.
		/// </summary>
		private List<string> newFiles = new List<string>();

		// archive fields
		private bool canUncompress;
		/// <summary>
		/// When true, the repair button opens the archive instead of starting a repair;
		/// ShowProgress sets it.
		/// </summary>
		private bool cmdUncompress;

		// sort fields
		private string sort = "filename";
		/// <summary>
		/// Current sort column key and direction. They match the column keys added in InitTable.
		/// </summary>
		private bool sortDown = true;

		private ArticleCommands cmds;
		private FileDownloadedHandler myFileDownloadedHandler;
		private DownloadFolderChangedHandler myDownloadFolderChangedHandler;
		private StatusChangedHandler myStatusChangedHandler;
		/// <summary>
		/// Which article each file description was matched to. AssignDescriptionsToArticles adds an
		/// entry only when none exists yet.
		/// </summary>
		private Map<FileDescription, Article> descriptionToArticle = new Map<FileDescription, Article>();

		private TableFileDescription table;
		private Button buttonCancel;
		private Button buttonRepair;
		private ProgressBar progressBar;
		private Label labelInfo1;
		private Label labelInfo2;
		private Button buttonFindMore;
		private Button buttonAutoDownload;

		private ArticleContextMenu articleContextMenu;

		/// <summary>
		/// A null articles list becomes an empty one, so the matching loops need no null checks.
		/// Handlers are kept in fields so Dispose can unsubscribe the same delegate instances.
		/// </summary>
		public Par2RepairForm(string parfile, List<Article> articles) {
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;

			if (articles == null) {
				articles = new List<Article>();
			}
			this.articles = articles;
			InitTable();

			cmds = new ArticleCmdsImpl(this);
			articleContextMenu.SetArticleCommands(cmds);
			// No fixed context menu; table_SelectionChanged attaches one per selection.
			table.ContextMenu = null;

			file = parfile;
			delayUpdateProgress = new DelayedTask(300, new ThreadStart(InvokeShowProgress));

			// PAR2 is tested before PAR1. Both branches wire progress and status to the same two
			// handlers.
			if (Par2Util.IsPar2File(parfile)) {
				fileBasename = Par2Util.GetPar2Basename(FileNameUtil.GetFilenameWithoutFolder(parfile));
				this.Text = fileBasename;
				repair = new Par2Repair(parfile);
				((Par2Repair)repair).Progress.Changed += new ProgressStatusChanged(Progress_Changed);
				((Par2Repair)repair).StatusChanged += new Par2Repair.StatusChangedDlg(repair_StatusChanged);
			} else if (Par2Util.IsPar1File(parfile)) {
				fileBasename = Par2Util.GetPar1Basename(FileNameUtil.GetFilenameWithoutFolder(parfile));
				this.Text = fileBasename;
				repair = new Par1Repair(parfile);
				((Par1Repair)repair).Progress.Changed += new ProgressStatusChanged(Progress_Changed);
				((Par1Repair)repair).StatusChanged += new Par1Repair.StatusChangedDlg(repair_StatusChanged);
			} else {
				// Plain verify files have no basename and no auto-download button.
				fileBasename = null;
				this.Text = FileNameUtil.GetFilenameWithoutExtension(parfile);
				isOtherVerifyFile = true;
				buttonAutoDownload.Visible = false;
			}

			myFileDownloadedHandler = new FileDownloadedHandler(AppEvents_FileDownloaded);
			AppEvents.FileDownloaded += myFileDownloadedHandler;
			myDownloadFolderChangedHandler = new DownloadFolderChangedHandler(AppEvents_DownloadFolderChanged);
			AppEvents.DownloadFolderChanged += myDownloadFolderChangedHandler;
			myStatusChangedHandler = new StatusChangedHandler(AppEvents_StatusChanged);
			AppEvents.StatusChanged += myStatusChangedHandler;

			WinUtil.Translate(resources, buttonRepair, buttonFindMore, buttonAutoDownload);
			buttonCancel.Text = resources.Cancel;
			WinUtil.InitColors(this);
		}

		/// <summary>
		/// The column keys "status", "filename", "size" and "status_info" are what table_Sort
		/// passes back and what Sort compares. The saved layout is loaded after the default sort is
		/// set.
		/// </summary>
		private void InitTable() {
			TableFileDescription.Column col;

			col = table.AddColumn("status", "", 20);
			col.AddImage(colStatus, 20);
			col.CanResize = false;
			col.CanMove = false;

			col = table.AddColumn("filename", "Filename", 400);
			col.AddText(colFilename);

			col = table.AddColumn("size", "Size", 60);
			col.AddTextStyle(colSize);

			col = table.AddColumn("status_info", "Status", 150);
			col.AddTextStyle(colStatusInfo);

			table.Localize(Resources.Instance);
			table.SetSort(sort, sortDown);
			table.LoadConfig("Par2RepairForm");
		}

		/// <summary>
		/// Complete, repaired and local files get a checkmark, incomplete files a question mark and
		/// missing files an exclamation mark. Server-only files show their matched article's icon,
		/// or a question mark when no article matched.
		/// </summary>
		private Image colStatus(FileDescription desc) {
			FileStatus status = desc.Status;

			if (status == FileStatus.Complete || status == FileStatus.Repaired || status == FileStatus.Local) {
				return Images.Get(NntpUtil.GetFileIcon(desc.FileName) | XImage.OverlayCheckmark);
			} else if (status == FileStatus.Incomplete) {
				return Images.Get(NntpUtil.GetFileIcon(desc.FileName) | XImage.OverlayQuestionmark);
			} else if (status == FileStatus.Server) {
				Article article = GetArticle(desc);
				if (article != null) {
					return Images.Get(NntpUtil.GetArticleIcon(article, true, null));
				} else {
					return Images.Get(NntpUtil.GetFileIcon(desc.FileName) | XImage.OverlayQuestionmark);
				}
			} else if (status == FileStatus.None) {
				return Images.Get(NntpUtil.GetFileIcon(desc.FileName) | XImage.OverlayExclamationmark);
			}
			return null;
		}

		private string colFilename(FileDescription desc) {
			return desc.FileName;
		}

		/// <summary>
		/// A length of -1 means unknown, so the matched article's size is used instead. If that is
		/// also -1 or no article matched, the cell stays empty.
		/// </summary>
		private XTextStyle colSize(FileDescription desc) {
			long size = desc.FileLength;
			if (size == -1) {
				Article article = GetArticle(desc);
				if (article != null) {
					size = article.Size;
				}
			}
			if (size == -1) {
				return new XTextStyle("");
			}
			return NntpUtil.FormatSizeStyle(size);
		}

		/// <summary>
		/// The text comes from the resource "filestatus_" plus the status name. A server file turns
		/// dark red when no article matched, because there is nothing to download.
		/// </summary>
		private XTextStyle colStatusInfo(FileDescription desc) {
			FileStatus status = desc.Status;

			Article article = GetArticle(desc);

			XTextStyle style = new XTextStyle(Resources.Instance.GetString("filestatus_" + status.ToString()));
			if (status == FileStatus.Server) {
				if (article == null) {
					style.Color = XColor.DarkRed;
				} else {
					style.Color = XColor.Black;
					style.Text = Resources.Instance.GetString("filestatus_Server");
				}
			} else if (status == FileStatus.Incomplete) {
				style.Color = XColor.DarkRed;
				// Max(1, ...) avoids a division by zero. Example: 7 of 20 slices gives 35%. A
				// result of 0% is left out, and values over 100 are capped.
				int perc = desc.NumFoundSlices * 100 / Math.Max(1, desc.NumSlices);
				if (perc > 0) {
					if (perc > 100) {
						perc = 100;
					}
					style.Text = style.Text + " (" + perc + "%)";
				}
			} else if (status == FileStatus.Complete || status == FileStatus.Repaired || status == FileStatus.Local) {
				style.Color = XColor.DarkBlue;
			}
			return style;
		}

		/// <summary>
		/// Unsubscribing first stops further wake-ups. Setting cancel, calling Stop and calling
		/// PulseAll under the lock then lets a worker blocked in Monitor.Wait return and leave its
		/// loop.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				AppEvents.FileDownloaded -= myFileDownloadedHandler;
				AppEvents.DownloadFolderChanged -= myDownloadFolderChangedHandler;
				AppEvents.StatusChanged -= myStatusChangedHandler;

				lock (this) {
					cancel = true;
					if (repair != null) {
						repair.Stop();
					}
					Monitor.PulseAll(this);
				}
				// Reports the closed form to Par2RepairManager.
				Par2RepairManager.Instance.Closed(this);
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.table = new NntpApp.controls.TableFileDescription();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonRepair = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.labelInfo1 = new System.Windows.Forms.Label();
			this.labelInfo2 = new System.Windows.Forms.Label();
			this.buttonFindMore = new System.Windows.Forms.Button();
			this.buttonAutoDownload = new System.Windows.Forms.Button();
			articleContextMenu = new ArticleContextMenu();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.table.BackColor = System.Drawing.SystemColors.Control;
			this.table.CanChangeSelection = true;
			this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.table.HeaderHeight = 18;
			this.table.ItemHeight = 16;
			this.table.Location = new System.Drawing.Point(0, 0);
			this.table.Name = "table";
			this.table.ScrollBarAlwaysVisible = false;
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.table.Size = new System.Drawing.Size(672, 436);
			this.table.TabIndex = 0;
			this.table.SelectionChanged += new NntpApp.controls.Table<FileDescription>.SelectionChangedHandler(this.table_SelectionChanged);
			this.table.Sort += new NntpApp.controls.Table<FileDescription>.SortEventHandler(this.table_Sort);
			this.table.ClickItem += new NntpApp.controls.Table<FileDescription>.ClickItemHandler(this.table_ClickItem);
			this.table.DragDropItems += new NntpApp.controls.Table<FileDescription>.DragDropItemsHandler(this.table_DragDropItems);
			this.table.DoubleClickItem += new NntpApp.controls.Table<FileDescription>.ClickItemHandler(this.table_DoubleClickItem);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonCancel.Location = new System.Drawing.Point(580, 508);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Abbrechen";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonRepair
			// 
			this.buttonRepair.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonRepair.Enabled = false;
			this.buttonRepair.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRepair.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonRepair.Location = new System.Drawing.Point(500, 508);
			this.buttonRepair.Name = "buttonRepair";
			this.buttonRepair.Size = new System.Drawing.Size(76, 23);
			this.buttonRepair.TabIndex = 2;
			this.buttonRepair.Text = "Reparieren";
			this.buttonRepair.Click += new System.EventHandler(this.buttonRepair_Click);
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.progressBar.Location = new System.Drawing.Point(0, 436);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(672, 12);
			this.progressBar.TabIndex = 3;
			// 
			// labelInfo1
			// 
			this.labelInfo1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.labelInfo1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelInfo1.Location = new System.Drawing.Point(8, 452);
			this.labelInfo1.Name = "labelInfo1";
			this.labelInfo1.Size = new System.Drawing.Size(656, 24);
			this.labelInfo1.TabIndex = 4;
			this.labelInfo1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelInfo1.UseMnemonic = false;
			// 
			// labelInfo2
			// 
			this.labelInfo2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.labelInfo2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelInfo2.Location = new System.Drawing.Point(8, 480);
			this.labelInfo2.Name = "labelInfo2";
			this.labelInfo2.Size = new System.Drawing.Size(656, 20);
			this.labelInfo2.TabIndex = 5;
			this.labelInfo2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelInfo2.UseMnemonic = false;
			// 
			// buttonFindMore
			// 
			this.buttonFindMore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonFindMore.Enabled = false;
			this.buttonFindMore.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonFindMore.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonFindMore.Location = new System.Drawing.Point(404, 508);
			this.buttonFindMore.Name = "buttonFindMore";
			this.buttonFindMore.Size = new System.Drawing.Size(80, 23);
			this.buttonFindMore.TabIndex = 6;
			this.buttonFindMore.Text = "Nach Dateien suchen";
			this.buttonFindMore.Click += new System.EventHandler(this.buttonFindMore_Click);
			// 
			// buttonAutoDownload
			// 
			this.buttonAutoDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAutoDownload.Enabled = false;
			this.buttonAutoDownload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAutoDownload.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonAutoDownload.Location = new System.Drawing.Point(316, 508);
			this.buttonAutoDownload.Name = "buttonAutoDownload";
			this.buttonAutoDownload.Size = new System.Drawing.Size(84, 23);
			this.buttonAutoDownload.TabIndex = 7;
			this.buttonAutoDownload.Text = "Download Wizard";
			this.buttonAutoDownload.Click += new System.EventHandler(this.buttonAutoDownload_Click);
			//
			// articleContextMenu
			//
			articleContextMenu.Location = new System.Drawing.Point(256, 80);
			articleContextMenu.Name = "articleContextMenu";
			articleContextMenu.Size = new System.Drawing.Size(136, 24);
			articleContextMenu.TabIndex = 8;
			articleContextMenu.Visible = false;
			// 
			// Par2RepairForm
			// 
			this.AcceptButton = this.buttonRepair;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(672, 538);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonRepair);
			this.Controls.Add(articleContextMenu);
			this.Controls.Add(this.buttonAutoDownload);
			this.Controls.Add(this.buttonFindMore);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelInfo2);
			this.Controls.Add(this.labelInfo1);
			this.Controls.Add(this.table);
			this.Name = "Par2RepairForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Par2RepairForm";
			this.Closed += new System.EventHandler(this.Par2RepairForm_Closed);
			this.Activated += new System.EventHandler(this.Par2RepairForm_Activated);
			this.Load += new System.EventHandler(this.Par2RepairForm_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// base.Dispose() runs the Dispose(bool) override, which unsubscribes the events and stops
		/// the worker.
		/// </summary>
		private void Par2RepairForm_Closed(object sender, EventArgs e) {
			base.Dispose();
		}

		private void Par2RepairForm_Activated(object sender, EventArgs e) {
			table.Focus();
		}

		/// <summary>
		/// Guarded by threadStarted, so repeated Load events start only one worker.
		/// </summary>
		private void StartThread() {
			lock (this) {
				if (!threadStarted) {
					threadStarted = true;
					ThreadUtil.StartThread("ParRepair", new ThreadStart(this.Run));
				}
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e) {
			this.Close();
		}

		/// <summary>
		/// Called from repair events and by the worker after each step. The call with ("", 0)
		/// resets the title and the bar.
		/// </summary>
		private void Progress_Changed(string title, int percent) {
			lock (this) {
				this.progressTitle = title;
				this.progressPercent = percent;
			}
			UpdatedProgress();
		}

		/// <summary>
		/// Runs on the worker thread. recoveryBytes is not used here.
		/// </summary>
		private void repair_StatusChanged(RepairStatus status, long neededRepairBytes, List<FileDescription> fileDescriptions, long recoveryBytes) {
			lock (this) {
				this.statusChanged = true;
				this.repairStatus = status;
				this.neededRepairBytes = neededRepairBytes;
				// A list with the same count as the last accepted one is ignored. In that case
				// only the status, the byte count and the changed flag are updated.
				if (fileDescriptions != null && this.oldFileDescriptionsCount != fileDescriptions.Count) {
					this.fileDescriptions = fileDescriptions;
					oldFileDescriptionsCount = fileDescriptions.Count;
				}
			}
			UpdatedProgress();
		}

		/// <summary>
		/// Every UI update goes through delayUpdateProgress, built with a 300 delay, instead of
		/// touching controls from the worker thread.
		/// </summary>
		private void UpdatedProgress() {
			if (cancel) {
				return;
			}
			delayUpdateProgress.Run();
		}

		/// <summary>
		/// Runs from the delayed task and passes ShowProgress to ZalraDor.Instance.Invoke. Failures
		/// are logged rather than thrown back into the task.
		/// </summary>
		private void InvokeShowProgress() {
			if (cancel) {
				return;
			}
			try {
				ZalraDor.Instance.Invoke(new ThreadStart(ShowProgress));
			} catch (Exception e) {
				AppLog.Log(e);
			}
		}

		private void ShowProgress() {
			if (cancel) {
				return;
			}
			try {
				string title;
				int progressPercent;
				RepairStatus repairStatus;
				long neededRepairBytes;
				List<FileDescription> fileDescriptions;
				bool statusChanged;
				// Takes a snapshot under the lock, so the worker can keep writing the fields while
				// the controls are set from the copies. Clearing statusChanged and
				// fileDescriptions marks them as consumed.
				lock (this) {
					statusChanged = this.statusChanged;
					title = this.progressTitle;
					progressPercent = this.progressPercent;
					repairStatus = this.repairStatus;
					neededRepairBytes = this.neededRepairBytes;
					fileDescriptions = this.fileDescriptions;
					this.statusChanged = false;
					this.fileDescriptions = null;
				}

				// Clamped to 0..100 because setting ProgressBar.Value outside its default range
				// throws.
				progressPercent = Math.Min(100, Math.Max(0, progressPercent));
				this.progressBar.Value = progressPercent;
				if (title == null) {
					title = "";
				}
				this.labelInfo1.Text = title;

				// The title and the bar change on every call; the table, info text and buttons
				// change only after a status change.
				if (statusChanged) {
					if (fileDescriptions != null) {
						table.Items = new List<FileDescription>(fileDescriptions);
						// check for archive files
						this.canUncompress = ContainsArchiveFiles(fileDescriptions);
						Sort(table.Items);
					}
					AssignDescriptionsToArticles();
					// refresh the table to update the colStatus images
					table.Refresh();

					// Repaired after a user-started repair is shown with the Finished text.
					if (repairStatus == RepairStatus.Repaired && didRepair) {
						repairStatus = RepairStatus.Finished;
					}

					string info = Resources.Instance.GetString("info_" + repairStatus.ToString());
					if (repairStatus == RepairStatus.MissingFiles) {
						info = info.Replace("{0}", NntpUtil.FormatSize(neededRepairBytes));
					}
					labelInfo2.Text = info;
					// Repairable states enable Repair. Otherwise, with RAR support and a complete
					// archive set, the button becomes Extract. Otherwise it is disabled.
					if (repairStatus == RepairStatus.RepairFailed || repairStatus == RepairStatus.RepairNeeded || repairStatus == RepairStatus.Repairable) {
						buttonRepair.Enabled = true;
						buttonRepair.Text = Resources.Instance["btn_repair"];
						cmdUncompress = false;
					} else if (PlatformSpecific.Instance.IsRarSupport && canUncompress && IsArchiveComplete(table.Items)) {
						buttonRepair.Enabled = true;
						buttonRepair.Text = Resources.Instance["btn_extract"];
						cmdUncompress = true;
					} else {
						buttonRepair.Enabled = false;
						buttonRepair.Text = Resources.Instance["btn_repair"];
						cmdUncompress = false;
					}
					// Find More and Download Wizard need at least one listed file.
					bool hasItems = table.Items.Count > 0;
					buttonFindMore.Enabled = hasItems;
					buttonAutoDownload.Enabled = hasItems;
				}
			} catch (Exception e) {
				AppLog.Log(e);
			}
		}

		/// <summary>
		/// Returns null for a null description; otherwise returns the cached match from
		/// descriptionToArticle.
		/// </summary>
		private Article GetArticle(FileDescription desc) {
			if (desc == null) {
				return null;
			}
			return descriptionToArticle[desc];
		}

		/// <summary>
		/// Matches each not-yet-matched file to the first article whose subject contains the
		/// filename, ignoring case. Example: "Show.part01.rar" matches a subject such as "[3/10]
		/// show.part01.rar yEnc". A file with no match is tried again on the next refresh.
		/// </summary>
		private void AssignDescriptionsToArticles() {
			foreach (FileDescription desc in table.Items) {
				if (!descriptionToArticle.ContainsKey(desc)) {
					foreach (Article article in articles) {
						if (article.Subject.ToLower().IndexOf(desc.FileName.ToLower()) != -1) {
							descriptionToArticle[desc] = article;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// The worker loop. After the initial scan, each pass first runs a pending quick scan. It
		/// then runs a pending repair, or else scans any newly downloaded files. With nothing to
		/// do, it waits on the form's monitor.
		/// </summary>
		private void Run() {
			if (cancel) {
				return;
			}
			Program.SetLanguage();

			try {
				if (isOtherVerifyFile) {
					RunOtherVerifyFile();
					return;
				}

				repair.InitialScan();
				Progress_Changed("", 0);

				while (!cancel) {
					if (quickScan) {
						quickScan = false;
						repair.QuickScan();
						Progress_Changed("", 0);
					}
					if (startRepair) {
						// startRepair is cleared before Repair runs, so a click that arrives
						// during the repair sets it again and is handled on the next pass.
						WinUtil.SetBusy(this, true);
						startRepair = false;
						repair.Repair();
						WinUtil.SetBusy(this, false);
						Progress_Changed("", 0);
					} else {
						// New files are scanned only in a pass with no pending repair. They stay
						// queued until then.
						List<string> files = GetNewFiles();
						if (files != null) {
							repair.ScanNewFiles(files, false);
							Progress_Changed("", 0);
						} else {
							// Pulsed by FileDownloaded, DownloadFolderChanged, the repair button
							// and Dispose.
							lock (this) {
								Monitor.Wait(this);
							}
						}
					}
				}
			} catch (Exception e) {
				// Once cancel is set, any exception ends the thread quietly. Otherwise ShowError
				// reports it and closes the form.
				if (cancel) {
					return;
				}
				ShowError(e);
			}
		}

		/// <summary>
		/// Builds descriptions from VerifyManager.ListFiles, then verifies every listed file in
		/// order and publishes status and progress for each. After each full pass it waits for a
		/// pulse and verifies everything again.
		/// </summary>
		private void RunOtherVerifyFile() {
			try {
				List<VerifyFileInfo> infoList = VerifyManager.ListFiles(file);
				if (infoList == null) {
					return;
				}
				string folder = FileNameUtil.GetFolder(file);
				List<FileDescription> fileDescriptions = new List<FileDescription>();
				foreach (VerifyFileInfo vi in infoList) {
					FileDescription desc = new FileDescription();
					desc.FileNameOriginal = vi.Filename;
					desc.FileName = SecurityUtil.CheckFilename(vi.Filename, true);
					desc.FilePath = folder + desc.FileName;
					// The size comes from the listing when present. Otherwise it is read from the
					// file on disk if it exists, and stays -1 (unknown) if not.
					desc.FileLength = (vi.IsSize) ? vi.Size : -1;
					if (!vi.IsSize) {
						try {
							if (File.Exists(desc.FilePath)) {
								desc.FileLength = new FileInfo(desc.FilePath).Length;
							}
						} catch (Exception) {
						}
					}
					desc.Status = FileStatus.None;
					fileDescriptions.Add(desc);
				}
				while (!cancel) {
					for (int i = 0; i < infoList.Count; i++) {
						if (cancel) {
							break;
						}
						VerifyFileInfo viCurrent = infoList[i];
						FileDescription descCurrent = fileDescriptions[i];

						int perc = i * 100 / infoList.Count;
						// The same list is passed each time. Only the first call is accepted as a
						// new list because the count never changes; later calls flag a status
						// change so the updated Status values are redrawn. Example: i = 3 of 12
						// gives 25%.
						repair_StatusChanged(RepairStatus.Before, 0, fileDescriptions, 0);
						Progress_Changed(descCurrent.FileName, perc);

						// Verify results map to table statuses: NotFound to Server, Size to
						// Incomplete, OK to Complete and IncompleteDir to Repaired. Any other
						// result stays Server, and an exception counts as Incomplete.
						FileStatus fileStatus = FileStatus.Server;
						try {
							VerifyStatus status = VerifyFile(viCurrent, ref descCurrent.FilePath);
							if (status == VerifyStatus.NotFound) {
								fileStatus = FileStatus.Server;
							}
							if (status == VerifyStatus.Size) {
								fileStatus = FileStatus.Incomplete;
							}
							if (status == VerifyStatus.OK) {
								fileStatus = FileStatus.Complete;
							}
							if (status == VerifyStatus.IncompleteDir) {
								fileStatus = FileStatus.Repaired;
							}
						} catch (Exception) {
							fileStatus = FileStatus.Incomplete;
						}
						descCurrent.Status = fileStatus;
					}
					Progress_Changed("", 0);
					// wait for new files or cancel
					lock (this) {
						// cancel is checked under the lock, so a Dispose that set it and pulsed
						// first is not missed.
						if (!cancel) {
							Monitor.Wait(this);
						}
					}
				}
			} catch (Exception e) {
				if (cancel) {
					return;
				}
				ShowError(e);
			}
		}

		/// <summary>
		/// Verifies the expected path first. Unless the result is OK, IncompleteDir or Error, it
		/// scans the folder for files whose lower-cased names start with the expected base name. An
		/// OK match wins at once. An IncompleteDir match returns Size if it is still an incomplete
		/// download. Otherwise the last Size match is used. path is updated to the chosen file.
		/// </summary>
		private static VerifyStatus VerifyFile(VerifyFileInfo inf, ref string path) {
			VerifyStatus status = VerifyManager.Verify(inf, path);
			if (status == VerifyStatus.OK || status == VerifyStatus.IncompleteDir || status == VerifyStatus.Error) {
				return status;
			}
			// check partial downloads
			try {
				// Holds a size-mismatch candidate while the loop keeps looking for a better match.
				string oldMatch = null;
				string baseMatch = TaskDownloadUtil.RemoveIncompleteExtension(path);
				baseMatch = FileNameUtil.GetFilenameWithoutExtension(baseMatch);
				baseMatch = baseMatch.ToLower();
				foreach (string file in Directory.GetFiles(FileNameUtil.GetFolder(path))) {
					if (FileNameUtil.GetFilenameWithoutFolder(file).ToLower().StartsWith(baseMatch)) {
						VerifyStatus status2 = VerifyManager.Verify(inf, file);
						if (status2 == VerifyStatus.OK) {
							path = file;
							return VerifyStatus.OK;
						}
						if (status2 == VerifyStatus.IncompleteDir) {
							path = file;
							return TaskDownloadUtil.IsIncompleteFile(file) ? VerifyStatus.Size : VerifyStatus.IncompleteDir;
						}
						if (status2 == VerifyStatus.Size) {
							oldMatch = file;
						}
					}
				}
				if (oldMatch != null) {
					path = oldMatch;
					return VerifyStatus.Size;
				}
			} catch (Exception) {
			}
			return status;
		}

		/// <summary>
		/// Logs the error, then shows the localized reason and closes the form. For read, write and
		/// rename errors, the message also gives the file name and the inner exception's message.
		/// </summary>
		private void ShowError(Exception e) {
			AppLog.Log(e);
			try {
				string info = "";
				string file = "";
				string path = null;

				bool hasFilename = false;
				if (e is Errors.ReadFileException) {
					info = Resources.Instance.GetString("err_read");
					path = ((Errors.ReadFileException)e).File;
					hasFilename = true;
				} else if (e is Errors.WriteFileException) {
					info = Resources.Instance.GetString("err_write");
					path = ((Errors.WriteFileException)e).File;
					hasFilename = true;
				} else if (e is Errors.RenameFileException) {
					info = Resources.Instance.GetString("err_rename");
					path = ((Errors.RenameFileException)e).File;
					hasFilename = true;
				} else {
					info = e.Message;
				}

				if (hasFilename && e.InnerException != null) {
					info += "\n" + e.InnerException.Message;
				}

				if (path != null) {
					file = Resources.Instance["err_filename"] + " " + FileNameUtil.GetFilenameWithoutFolder(path);
				}

				// resources["msg_error"] supplies the {0} slot, and "\n{1}" adds the file line.
				MessageBox.Show(this, string.Format(resources["msg_error"] + "\n{1}", info, file), resources["msg_error_title"], MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				Close();
			} catch (Exception e2) {
				AppLog.Log(e2);
			}
		}

		/// <summary>
		/// Takes the pending paths and leaves a fresh empty list, so each download is scanned once.
		/// Returns null when nothing is pending.
		/// </summary>
		private List<string> GetNewFiles() {
			List<string> files = null;
			lock (this) {
				if (newFiles.Count > 0) {
					files = newFiles;
					newFiles = new List<string>();
				}
			}
			return files;
		}

		/// <summary>
		/// Stores the path and wakes the worker. It runs on whichever thread raises the event.
		/// </summary>
		private void AppEvents_FileDownloaded(string path) {
			lock (this) {
				newFiles.Add(path);
				Monitor.PulseAll(this);
			}
		}

		/// <summary>
		/// Requests a quick scan on the worker's next pass.
		/// </summary>
		private void AppEvents_DownloadFolderChanged() {
			lock (this) {
				quickScan = true;
				Monitor.PulseAll(this);
			}
		}

		/// <summary>
		/// In extract mode, opens the archive. Otherwise it flags a repair, sets didRepair for the
		/// Finished message, wakes the worker and disables the button until the next status update.
		/// </summary>
		private void buttonRepair_Click(object sender, EventArgs e) {
			lock (this) {
				if (cmdUncompress) {
					if (PlatformSpecific.Instance.IsRarSupport) {
						UncompressArchive(table.Items);
					}
				} else {
					WinUtil.SetBusy(this, true);
					startRepair = true;
					didRepair = true;
					Monitor.PulseAll(this);
					buttonRepair.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Sorts in place by the current column. For "size" the direction is inverted, so the same
		/// sortDown value gives the opposite order to the other columns. An unknown column only
		/// reverses the list when down is false.
		/// </summary>
		private void Sort(List<FileDescription> list) {
			bool down = sortDown;
			if (sort == "filename") {
				list.Sort(new FileDescription.SortFilename());
			}
			if (sort == "size") {
				list.Sort(new FileDescription.SortFilesize());
				down = !down;
			}
			if (sort == "status" || sort == "status_info") {
				list.Sort(new FileDescription.SortStatus());
			}
			if (!down) {
				list.Reverse();
			}
		}

		/// <summary>
		/// Remembers the column and direction so that later list rebuilds in ShowProgress use the
		/// same order.
		/// </summary>
		private void table_Sort(List<FileDescription> list, string column, bool down) {
			sort = column;
			sortDown = down;
			Sort(list);
		}

		/// <summary>
		/// Opens the file if it exists locally. Otherwise it opens the matched article, or starts a
		/// search by filename. Errors are ignored.
		/// </summary>
		private void table_DoubleClickItem(FileDescription desc, int index, string column) {
			try {
				// open item, if file exists
				if (desc != null && File.Exists(desc.FilePath)) {
					AppCommandsWindows.Instance.OpenFile(desc.FilePath, false, null);
					return;
				}

				// search article, if file doesn't exist
				if (desc != null) {
					Article article = GetArticle(desc);
					if (article != null) {
						cmds.OpenArticle(article);
					} else {
						AppCommandsWindows.Instance.SearchForFile(desc.FileName);
					}
					return;
				}
			} catch {
			}
		}

		/// <summary>
		/// Drags only files that exist on disk, as a sorted copy of their paths. If there are none,
		/// nothing happens.
		/// </summary>
		private void table_DragDropItems(List<FileDescription> items) {
			List<string> files = ToFileList(items);
			if (files.Count == 0) {
				return;
			}
			files = new List<string>(files);
			files.Sort();

			DataObject data = new DataObject();
			data.SetData(DataFormats.FileDrop, files.ToArray());
			this.DoDragDrop(data, DragDropEffects.All);
		}

		private List<string> ToFileList(List<FileDescription> items) {
			List<string> files = new List<string>();
			foreach (FileDescription desc in items) {
				// add path to file drop
				try {
					if (FileUtil.ExistsFile(desc.FilePath)) {
						files.Add(desc.FilePath);
					}
				} catch (Exception) {
				}
			}
			return files;
		}

		/// <summary>
		/// Passes the file, basename, current items and needed repair bytes to FindMoreFiles, then
		/// brings the main window to the front.
		/// </summary>
		private void buttonFindMore_Click(object sender, EventArgs ea) {
			try {
				new FindMoreFiles(file, fileBasename, table.Items, neededRepairBytes);
				ZalraDor.Instance.BringToFront();
			} catch (Exception e) {
				AppLog.Log(e);
			}
		}

		private bool ContainsArchiveFiles(List<FileDescription> descList) {
			return GetArchiveFile(descList) != null;
		}

		/// <summary>
		/// Returns the first listed file whose name counts as an archive, or null.
		/// </summary>
		private FileDescription GetArchiveFile(List<FileDescription> descList) {
			if (descList == null) {
				return null;
			}
			foreach (FileDescription desc in descList) {
				if (FileNameUtil.IsArchiveFile(desc.FileName)) {
					return desc;
				}
			}
			return null;
		}

		/// <summary>
		/// Opens the archive only if the whole set is complete. The form closes before the archive
		/// is opened.
		/// </summary>
		private bool UncompressArchive(List<FileDescription> descList) {
			FileDescription descArchive = GetArchiveFile(descList);
			if (descArchive == null) {
				return false;
			}

			if (!IsArchiveComplete(descList)) {
				return false;
			}

			Close();
			AppCommandsWindows.Instance.OpenArchive(descArchive.FilePath, false);
			return true;
		}

		/// <summary>
		/// The first archive file's part info defines the set, and every listed file in that set
		/// must be Complete; Repaired and Local do not count. An archive name with no part info
		/// makes the result false.
		/// </summary>
		private bool IsArchiveComplete(List<FileDescription> descList) {
			FileDescription descArchive = GetArchiveFile(descList);
			if (descArchive == null) {
				return false;
			}
			UnRarUtil.RarPart part = UnRarUtil.GetPartInfo(descArchive.FileName);
			if (part == null) {
				return false;
			}
			foreach (FileDescription desc in descList) {
				if (part.FileMatches(desc.FileName) && desc.Status != FileStatus.Complete) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Queues the par file in the auto-download manager, switches to its tab and closes this
		/// form.
		/// </summary>
		private void buttonAutoDownload_Click(object sender, EventArgs e) {
			AutoDownloadManager.Instance.AddTask(file, 0, null, false);
			AppCommandsWindows.Instance.OpenAutoDownloadTab();
			Close();
		}

		/// <summary>
		/// Clicking the status icon downloads the matched article.
		/// </summary>
		private void table_ClickItem(object item, int index, string column) {
			if (column == "status") {
				Article article = GetArticle((FileDescription)item);
				if (article != null) {
					cmds.DownloadArticle(article);
				}
			}
		}

		/// <summary>
		/// An app status change only redraws the table, on the main thread and without waiting.
		/// </summary>
		private void AppEvents_StatusChanged() {
			ThreadUtilWindows.RunInMainThreadNoWait(this, new ThreadStart(delegate() {
				table.Refresh();
			}));
		}

		/// <summary>
		/// Adjusts the buttons using a Graphics from this form, then starts the worker.
		/// </summary>
		private void Par2RepairForm_Load(object sender, EventArgs e) {
			using (Graphics gr = this.CreateGraphics()) {
				WinUtil.FixButtons(gr, buttonCancel, buttonRepair, buttonFindMore, buttonAutoDownload);
			}
			StartThread();
		}

		/// <summary>
		/// The article context menu is attached only when at least one selected file has a matched
		/// article.
		/// </summary>
		private void table_SelectionChanged(List<FileDescription> selectedItems) {
			bool hasArticle = false;
			foreach (FileDescription desc in selectedItems) {
				if (GetArticle(desc) != null) {
					hasArticle = true;
				}
			}
			if (hasArticle) {
				table.ContextMenuStrip = articleContextMenu.GetContextMenu();
			} else {
				table.ContextMenuStrip = null;
			}
		}

		/// <summary>
		/// Exposes the form's matched articles to the shared article menu and commands: the
		/// selection, the full list, a group, and selecting rows from articles.
		/// </summary>
		private class ArticleCmdsImpl : ArticleCommands {
			private Par2RepairForm frm;
			public ArticleCmdsImpl(Par2RepairForm frm) {
				this.frm = frm;
			}

			public override List<Article> GetArticles() {
				List<Article> articles = new List<Article>();
				foreach (FileDescription desc in frm.table.GetSelectedItems()) {
					Article article = frm.GetArticle(desc);
					if (article != null) {
						articles.Add(article);
					}
				}
				return articles;
			}

			public override List<Article> GetAllArticles() {
				List<Article> articles = new List<Article>();
				foreach (FileDescription desc in frm.table.Items) {
					Article article = frm.GetArticle(desc);
					if (article != null) {
						articles.Add(article);
					}
				}
				return articles;
			}

			/// <summary>
			/// Builds a group titled with the basename that holds all matched articles, with an
			/// empty MessageID. For plain verify files the basename is null.
			/// </summary>
			public override Filegroup GetThread() {
				Filegroup group = new Filegroup();
				group.Newsgroup = GetGroupName();
				group.Title = frm.fileBasename;
				group.NiceTitle = frm.fileBasename;
				group.MessageID = "";
				group.Articles = GetAllArticles();
				return group;
			}

			/// <summary>
			/// Selects the rows whose matched article is in the given list. Rows without a match
			/// are never selected.
			/// </summary>
			public override void SelectArticles(List<Article> articles) {
				Set<Article> articleSet = new Set<Article>(articles);
				List<FileDescription> descList = new List<FileDescription>();
				foreach (FileDescription desc in frm.table.Items) {
					Article article = frm.GetArticle(desc);
					if (article != null && articleSet.Contains(article)) {
						descList.Add(desc);
					}
				}
				frm.table.SetSelection(descList);
				frm.table.Refresh();
			}

			protected override void Refresh() {
				frm.table.Refresh();
			}
		}
	}
}
