/*
 * A settings dialog that hosts seven configuration tab controls and shows one at a time, switched
 * from a toolbar or by DoShow's target. Tabs load lazily: the first time a tab is opened, CfgLoad
 * runs and the tab is recorded in loadedTabs. On OK, Save runs three passes over the loaded tabs
 * only (validate, save, finish) and stops at the first failure. DoShow reuses the form held in the
 * static Instance field while it is not disposed, and otherwise builds a new one.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.forms;
using NntpApp.util;
using NntpApp.controls;

namespace NntpApp.nntp.config {
	public class ConfigForm : Form {
		
		/// <summary>
		/// Supplies the title, button captions, toolbar labels and the error box title.
		/// </summary>
		private static XResource resources = new XResource("Config");
		
		//---------------------------
		
		private ConfigTabServer tabAccount;
		private ConfigTabDownload tabDownload;
		private ConfigTabChat tabChat;
		private ConfigTabApplication tabMisc;
		
		private ConfigTabWatch tabNotification;
		private ConfigTabProxy tabProxyserver;
		private ConfigTabWeb tabWeb;
		
		/// <summary>
		/// This order sets the order of the validate, save and finish passes in Save.
		/// </summary>
		private ConfigTab[] configTabs;
		/// <summary>
		/// Null until the first successful OpenTab, so the first switch skips the CfgSwitch veto.
		/// </summary>
		private ConfigTab currentTab;
		
		/// <summary>
		/// Set in the constructor and cleared in ConfigForm_Closed, so DoShow only reuses a form
		/// that is still open.
		/// </summary>
		private static ConfigForm Instance = null;
		/// <summary>
		/// Only tabs whose CfgLoad succeeded are added, so tabs never opened are neither validated
		/// nor saved.
		/// </summary>
		private Set<ConfigTab> loadedTabs = new Set<ConfigTab>();
		/// <summary>
		/// Lets OpenTab uncheck the old tab's toolbar item and check the new one.
		/// </summary>
		private Map<ConfigTab, XToolbarItem> tabToToolbarItem = new Map<ConfigTab, XToolbarItem>();
		
		//-- Win32 Standard Layout ---------------------------
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		
		private controls.XToolbar toolbar;
		private System.Windows.Forms.Panel contentPanel;
		private controls.HDividerControl2 hDividerControl;
		
		private System.ComponentModel.Container components = null;

		//-- Constructor -------------------------------------
		
		private ConfigForm() {
			try {
				// Any exception during setup is only logged, so the caller still receives the
				// form.
				Instance = this;
				InitializeComponent();
				
				this.Icon = ZalraDor.AppIcon;
				
				this.Text = resources.Title;
				this.buttonCancel.Text = resources.Cancel;
				this.buttonOK.Text    = resources.OK;

				// Must run before InitToolbar, which uses these tab fields as map keys.
				InitConfigTabs();
				InitToolbar();
				WinUtil.InitColors(this);
			}
			catch (Exception ex) {
				AppLog.Log("ConfigForm", ex);
			}
		} //method
		
		//---------------------
		
		private void InitConfigTabs() {
			
			tabAccount      = new ConfigTabServer();
			tabDownload     = new ConfigTabDownload();
			tabChat         = new ConfigTabChat();
			tabMisc         = new ConfigTabApplication();
			
			tabNotification = new ConfigTabWatch();
			tabProxyserver  = new ConfigTabProxy();
			tabWeb          = new ConfigTabWeb();
			
			this.configTabs = new ConfigTab[] {
				tabAccount, 
				tabDownload, 
				tabChat, 
				tabMisc, 
				
				tabNotification,
				tabProxyserver,
				tabWeb,
			};
			
			// Tabs are added hidden to the form itself, not to contentPanel. OpenTab later places
			// the shown tab over contentPanel's bounds, and contentPanel stays invisible as a
			// layout placeholder.
			foreach (ConfigTab tab in configTabs)
			{
				tab.Visible = false;
				Controls.Add(tab);
			}
		} //method
		
		private void InitToolbar() {
			toolbar.SetDefaultStyle(controls.XToolbarStyle.IconText);
			
			XToolbarItem i;
			
			// Each item's handler opens the matching tab, and its entry in tabToToolbarItem is
			// what OpenTab checks and unchecks.
			i = toolbar.AddItem(resources["tabAccount"], Images.Identity_32x32, new EventHandler(OpenTabAccount));
			tabToToolbarItem[tabAccount] = i;
			
			i = toolbar.AddItem(resources["tabDownload"], Images.ToolbarTransferlist, new EventHandler(OpenTabDownload));
			tabToToolbarItem[tabDownload] = i;
			
			i = toolbar.AddItem(resources["tabChat"], Images.ToolbarChat, new EventHandler(OpenTabChat));
			tabToToolbarItem[tabChat] = i;
			
			i = toolbar.AddItem(resources["tabMisc"], Images.ToggleLog_32x32, new EventHandler(OpenTabMisc));
			tabToToolbarItem[tabMisc] = i;
			
			i = toolbar.AddItem(resources["tabNotification"], Images.MailGeneric_32x32, new EventHandler(OpenTabNotification));
			tabToToolbarItem[tabNotification] = i;
			
			i = toolbar.AddItem(resources["tabProxyserver"], Images.Window_32x32, new EventHandler(OpenTabProxyserver));
			tabToToolbarItem[tabProxyserver] = i;
			
			i = toolbar.AddItem(resources["tabWeb"], Images.Browser_32x32, new EventHandler(OpenTabWeb));
			tabToToolbarItem[tabWeb] = i;
		} //method
		
		private void OpenTabAccount(object sender, EventArgs ea) {
			OpenTab(tabAccount);
		}
		private void OpenTabDownload(object sender, EventArgs ea) {
			OpenTab(tabDownload);
		}
		private void OpenTabChat(object sender, EventArgs ea) {
			OpenTab(tabChat);
		}
		private void OpenTabMisc(object sender, EventArgs ea) {
			OpenTab(tabMisc);
		}
		
		private void OpenTabNotification(object sender, EventArgs ea) {
			OpenTab(tabNotification);
		}
		private void OpenTabProxyserver(object sender, EventArgs ea) {
			OpenTab(tabProxyserver);
		}
		private void OpenTabWeb(object sender, EventArgs ea) {
			OpenTab(tabWeb);
		}
		
		protected override void Dispose(bool disposing) {
			if(disposing && components != null){
				components.Dispose();
			}
			base.Dispose(disposing);
		} //method
		private void InitializeComponent() {
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.toolbar = new NntpApp.controls.XToolbar();
			this.contentPanel = new System.Windows.Forms.Panel();
			this.hDividerControl = new NntpApp.controls.HDividerControl2();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(464, 433);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(79, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonCancel.Location = new System.Drawing.Point(546, 433);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(79, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// toolbar
			// 
			this.toolbar.BackColor = System.Drawing.SystemColors.ControlLight;
			this.toolbar.BoundsSpacing = 2;
			this.toolbar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.toolbar.ItemSpacing = 10;
			this.toolbar.Location = new System.Drawing.Point(0, 0);
			this.toolbar.MarginBottom = 5;
			this.toolbar.MarginLeft = 10;
			this.toolbar.MarginRight = 10;
			this.toolbar.MarginTop = 5;
			this.toolbar.Name = "toolbar";
			this.toolbar.Size = new System.Drawing.Size(636, 56);
			this.toolbar.TabIndex = 4;
			this.toolbar.TabStop = false;
			// 
			// contentPanel
			// 
			this.contentPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.contentPanel.Location = new System.Drawing.Point(4, 60);
			this.contentPanel.Name = "contentPanel";
			this.contentPanel.Size = new System.Drawing.Size(628, 364);
			this.contentPanel.TabIndex = 1;
			this.contentPanel.Visible = false;
			// 
			// hDividerControl
			// 
			this.hDividerControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.hDividerControl.Location = new System.Drawing.Point(0, 56);
			this.hDividerControl.Name = "hDividerControl";
			this.hDividerControl.Size = new System.Drawing.Size(636, 3);
			this.hDividerControl.TabIndex = 6;
			// 
			// ConfigForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(634, 464);
			this.Controls.Add(this.hDividerControl);
			this.Controls.Add(this.contentPanel);
			this.Controls.Add(this.toolbar);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Settings";
			this.Load += new System.EventHandler(this.ConfigForm_Load);
			this.Closed += new System.EventHandler(this.ConfigForm_Closed);
			this.Activated += new System.EventHandler(this.ConfigForm_Activated);
			this.ResumeLayout(false);

		}
		
		//---------------------
		
		private void buttonCancel_Click(object sender, EventArgs e) {
			// Closes without saving. ConfigForm_Closed then clears Instance and disposes the form.
			Close();
		}
		
		private void buttonOK_Click(object sender, EventArgs e) {
			// On failure the dialog stays open, showing the failing tab.
			if (this.Save()) {
				Close();
			}
		} //method
		
		//---------------------
		
		public bool Save() {
			// All loaded tabs are validated before any is saved, so one invalid tab stops every
			// save. The busy state is cleared before each ShowError so the message box is not
			// shown while busy; the finally block covers the other exits.
			WinUtil.SetBusy(this, true);
			try {
				
				foreach (ConfigTab tab in configTabs)
				{
					if (loadedTabs.Contains(tab)) {
						try {
							tab.CfgValidate();
						} catch (Exception ex) {
							WinUtil.SetBusy(this, false);
							ShowError(tab, ex);
							return false;
						}
					}
				}
				
				foreach (ConfigTab tab in configTabs)
				{
					if (loadedTabs.Contains(tab)) {
						try {
							tab.CfgSave();
						} catch (Exception ex) {
							WinUtil.SetBusy(this, false);
							ShowError(tab, ex);
							return false;
						}
					}
				}
				
				foreach (ConfigTab tab in configTabs)
				{
					if (loadedTabs.Contains(tab)) {
						try {
							tab.CfgFinished();
						} catch (Exception ex) {
							WinUtil.SetBusy(this, false);
							ShowError(tab, ex);
							return false;
						}
					}
				}
			}
			finally {
				WinUtil.SetBusy(this, false);
			}
			return true;
		} //method
		
		private void ConfigForm_Closed(object sender, EventArgs e) {
			// Clearing Instance makes the next DoShow build a fresh form.
			Instance = null;
			this.Dispose(true);
		} //method
		
		/// <summary>
		/// Brings the failing tab forward; OpenTab returns at once if that tab is already current.
		/// Focus is set before and again after the modal box, since the box takes focus while open.
		/// </summary>
		private void ShowError(ConfigTab tab, Exception e) {
			OpenTab(tab);
			
			String message = e.Message;
			
			Control control = null;
			if (e is ConfigException) {
				control = ((ConfigException) e).Control;
			}
			
			if (control != null) {
				control.Focus();
			}
			
			// With an empty message only the focus is moved.
			if (StringUtil.IsNotEmpty(message)) {
				MessageBox.Show(this, message, resources["error_title"], MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			
			if (control != null) {
				control.Focus();
			}
		} //method
		
		//---------------------
		
		private void OpenTab(ConfigTab tab) {
			if (tab == null || tab == currentTab) {
				return;
			}
			
			//--
			
			if (currentTab != null) {
				try {
					// CfgSwitch acts as a veto. If it throws, the current tab stays shown and its
					// error is displayed.
					currentTab.CfgSwitch();
				} catch (Exception ex) {
					AppLog.Log(ex);
					ShowError(currentTab, ex);
					return;
				}
			}
			
			//--
			
			try {
				WinUtil.SetBounds(tab, contentPanel.Left, contentPanel.Top, contentPanel.Width, contentPanel.Height);
				// The new tab is shown before the old one is hidden.
				tab.Visible = true;
				
				if (currentTab != null) {
					currentTab.Visible = false;
					
					XToolbarItem tbi1 = tabToToolbarItem[currentTab];
					if (tbi1 != null) {
						tbi1.Checked = false;
						toolbar.Invalidate();
					}
				}
				currentTab = tab;
				
				XToolbarItem tbi2 = tabToToolbarItem[tab];
				if (tbi2 != null) {
					tbi2.Checked = true;
					toolbar.Invalidate();
				}
			} catch (Exception ex) {
				// Layout failures are only logged, so loading below still runs.
				AppLog.Log(ex);
				//--- continue, non-critical
			}
			
			//--
			
			try {
				// If CfgLoad throws, the tab is not recorded, so the next open retries the load.
				if ( ! loadedTabs.Contains(tab)) {
					tab.CfgLoad();
					loadedTabs.Add(tab);
				}
				
				// Runs on every switch to the tab and again from ConfigForm_Activated.
				tab.CfgSelected();
			} catch (Exception ex) {
				AppLog.Log(ex);
				ShowError(tab, ex);
			}
		} //method
		
		/// <summary>
		/// Lets the visible tab refresh each time the window regains activation.
		/// </summary>
		private void ConfigForm_Activated(Object sender, EventArgs ea) {
			if (currentTab != null) {
				try {
					currentTab.CfgSelected();
				} catch (Exception ex) {
					AppLog.Log(ex);
					ShowError(currentTab, ex);
				}
			}
		} //method
		
		//---------------------
		
		private void SwitchTo(ConfigTarget target) {
			// Maps a target to its tab. Some tabs get SetConfigTarget first so they can focus a
			// sub-area; for example, ConfigTarget.Queue goes to tabDownload. A target not listed
			// here leaves the current tab unchanged, and on a new form no tab is shown.
			if (target == ConfigTarget.Account || target == ConfigTarget.Create || target == ConfigTarget.PROVIDER_ACCOUNT
				|| target == ConfigTarget.AccountAndProxy) {
				tabAccount.SetConfigTarget(target);
				OpenTab(tabAccount);
			}
			else if (target == ConfigTarget.Trigger || target == ConfigTarget.Watch) {
				OpenTab(tabNotification);
			}
			else if (target == ConfigTarget.Chat || target == ConfigTarget.Nickname
				|| target == ConfigTarget.TabCommentHistory) {
				tabChat.SetConfigTarget(target);
				OpenTab(tabChat);
			}
			else if (target == ConfigTarget.Download || target == ConfigTarget.Limitation || target == ConfigTarget.Queue
				|| target == ConfigTarget.Transfers || target == ConfigTarget.WORKING_DOWNLOADS
				|| target == ConfigTarget.DownloadPath || target == ConfigTarget.FilesTab) {
				tabDownload.SetConfigTarget(target);
				OpenTab(tabDownload);
			}
			else if (target == ConfigTarget.General) {
				OpenTab(tabMisc);
			}
			else if (target == ConfigTarget.OPTIONS) {
				OpenTab(tabMisc);
			}
			else if (target == ConfigTarget.Web) {
				OpenTab(tabWeb);
			}
		} //method
		
		/// <summary>
		/// Opens the dialog without account credentials.
		/// </summary>
		public static void DoShow(ConfigTarget target) {
			DoShow(target, null, null);
		} //method
		
		public static void DoShow(ConfigTarget target, String user, String password) {
			try {
				ConfigForm f;
				
				// Restores and raises the existing dialog instead of opening a second one.
				if (Instance!=null && ! Instance.IsDisposed) {
					Instance.WindowState = FormWindowState.Normal;
					Instance.BringToFront();
					Instance.SwitchTo(target);
					f = Instance;
				}
				else {
					// SwitchTo runs before Show, so the chosen tab is loaded before the form first
					// appears.
					f = new ConfigForm();
					f.SwitchTo(target);
					f.Show();
				}
				
				// For account creation, the credentials are passed to the account tab. The main
				// window is raised, then this dialog is put in the foreground above it.
				if (target == ConfigTarget.Create || target == ConfigTarget.PROVIDER_ACCOUNT) {
					f.tabAccount.ConfigAccount(user, password);
					WinUtil.BringToFront(ZalraDor.Instance);
					WinUtil.SetForegroundWindow(f.Handle);
				}
				
			} catch (Exception ex) {
				// Failures are logged, not rethrown, so callers never see them.
				AppLog.Log(ex);
			}
		} //method
		
		private void ConfigForm_Load(object sender, EventArgs e) {
			// The Graphics object from CreateGraphics is used to fit the OK and Cancel buttons,
			// and the using block disposes it afterwards.
			using (Graphics g = this.CreateGraphics()) {
				
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, new Button[] { buttonOK, buttonCancel });
			}
		} //method
		
	} //class
	
} //namespace
