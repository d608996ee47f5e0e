/*
 * Hosts a web browser under a toolbar with back/forward buttons and link buttons that open fixed
 * pages, a member page or a partner link. When the control loads outside the designer, it
 * subscribes to three application events. It then opens the account page if the account is
 * disabled, or if a trial account has hit its download limit; otherwise it opens the start page.
 * The start page is the partner link when one exists and the forum otherwise, and the partner
 * button is shown or hidden to match. The isDisabledAccount flag lets the account page open only
 * once and stops later partner changes from replacing it. Dispose removes the handlers that Load
 * added.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using AxWMPLib;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
	public class ZalraDorInternetPanel : UserControl
	{
		private XToolbarItem bPartner;
		private XToolbarItem bMember;

		/// <summary>
		/// The delegates are kept so Dispose can remove the same instances. They stay null in the
		/// designer, where Load subscribes nothing.
		/// </summary>
		private PartnerInfoChangedHandler myPartnerChangedHandler = null;
		private AccountStatusChangedHandler myAccountStatusChangedHandler = null;
		private AccountChangedHandler myAccountChangedHandler = null;

		private XToolbar toolbar;
		private WebbrowserControl webbrowserControl;

		private static XResource resources = new XResource("Web Browser");

		public ZalraDorInternetPanel()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception e)
			{
				AppLog.Log(e);
				throw;
			}
			// Runs after InitializeComponent because it adds items to the toolbar created there.
			InitToolbar();
			WinUtil.InitColors(this);
		}

		private void InitToolbar()
		{
			toolbar.AddItem(null, Images.ArrowLeftGreen24, new EventHandler(CmdBack));
			toolbar.AddItem(null, Images.ArrowRightGreen24, new EventHandler(CmdForward));
			toolbar.SetDefaultStyle(XToolbarStyle.TEXT_COLOR);

			// Shared vertical shift applied to each text button.
			int offsetY = 2;

			XToolbarItem item = toolbar.AddItem(resources.TranslateAppName(resources["bForum"], true), null, new EventHandler(CmdForum));
			item.OffsetY = offsetY;
			item.OffsetX = 5;

			bMember = toolbar.AddItem(resources["bMember"], null, new EventHandler(CmdMember));
			bMember.Visible = AppConfig.Instance.IsAccountConfigured();
			bMember.OffsetY = offsetY;

			item = toolbar.AddItem(resources["bFAQ"], null, new EventHandler(CmdFAQ));
			item.OffsetY = offsetY;
			item = toolbar.AddItem(resources["bSupport"], null, new EventHandler(CmdSupport));
			item.OffsetY = offsetY;
			// Created without text; InitStartPage sets its caption and visibility.
			bPartner = toolbar.AddItem(null, null, new EventHandler(CmdPartner));
			bPartner.Visible = false;
			bPartner.OffsetY = offsetY;

			GraphicsUtil.InitDefaultToolbar(toolbar);
		}

		private string GetForumURL()
		{
			return "http://forum.zalrador.example/";
		}

		public void OpenDisabledAccountURL()
		{
			// Posts to the UI thread without waiting, so event handlers on other threads can call
			// it.
			ThreadUtilWindows.RunInMainThreadNoWait(this, delegate()
			{
				Open(Partner.Instance.GetCreateAccountURL());
			});
		}

		/// <summary>
		/// Set once and never cleared, so the account page opens at most once per control. It also
		/// blocks partner-driven start page reloads.
		/// </summary>
		private bool isDisabledAccount = false;

		private void OpenDisabledAccountURLOnce()
		{
			if (!isDisabledAccount)
			{
				isDisabledAccount = true;
				OpenDisabledAccountURL();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (myPartnerChangedHandler != null)
				{
					AppEvents.PartnerInfoChanged -= myPartnerChangedHandler;
				}
				if (myAccountStatusChangedHandler != null)
				{
					AppEvents.AccountStatusChanged -= myAccountStatusChangedHandler;
				}
				if (myAccountChangedHandler != null)
				{
					AppEvents.AccountChanged -= myAccountChangedHandler;
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private IContainer components;

		private void InitializeComponent()
		{
			this.toolbar = new NntpApp.controls.XToolbar();
			this.webbrowserControl = new NntpApp.controls.WebbrowserControl();
			this.SuspendLayout();
			// 
			// toolbar
			// 
			this.toolbar.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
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
			this.toolbar.Size = new System.Drawing.Size(768, 40);
			this.toolbar.TabIndex = 1;
			// 
			// webbrowserControl
			// 
			this.webbrowserControl.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.webbrowserControl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.webbrowserControl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.webbrowserControl.Location = new System.Drawing.Point(0, 40);
			this.webbrowserControl.Name = "webbrowserControl";
			this.webbrowserControl.ShowFavorites = false;
			this.webbrowserControl.ShowIcons = false;
			this.webbrowserControl.ShowStatusBar = false;
			this.webbrowserControl.ShowURL = false;
			this.webbrowserControl.Size = new System.Drawing.Size(768, 408);
			this.webbrowserControl.TabIndex = 2;
			this.webbrowserControl.URL = "about:blank";
			// 
			// ZalraDorInternetPanel
			// 
			this.Controls.Add(this.webbrowserControl);
			this.Controls.Add(this.toolbar);
			this.Name = "ZalraDorInternetPanel";
			this.Size = new System.Drawing.Size(768, 448);
			this.Load += new System.EventHandler(this.WebBrowserPanel_Load);
			this.ResumeLayout(false);

		}

		private void WebBrowserPanel_Load(object sender, EventArgs e)
		{
			if (!DesignMode)
			{
				myAccountStatusChangedHandler = new AccountStatusChangedHandler(AppEvents_AccountStatusChanged);
				AppEvents.AccountStatusChanged += myAccountStatusChangedHandler;
				myPartnerChangedHandler = new PartnerInfoChangedHandler(AppEvents_PartnerInfoChanged);
				AppEvents.PartnerInfoChanged += myPartnerChangedHandler;
				myAccountChangedHandler = new AccountChangedHandler(AppEvents_AccountChanged);
				AppEvents.AccountChanged += myAccountChangedHandler;
				
				// Same rule as the status handler: a disabled account, or a trial account whose
				// download limit is reached.
				if (AccountStatusUpdater.Instance.IsAccountDisabled || (AccountStatusUpdater.Instance.DownloadLimitReached && AppConfig.Instance.IsTrialAccount()))
				{
					OpenDisabledAccountURLOnce();
				}
				else
				{
					InitStartPage();
				}
			}
		}

		private void AppEvents_AccountChanged()
		{
			// Waits on the main thread so the toolbar is changed only there. bMember is null until
			// InitToolbar has run.
			ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, delegate()
			{
				if (bMember != null)
				{
					bMember.Visible = AppConfig.Instance.IsAccountConfigured();
					toolbar.Invalidate();
				}
			});
		}

		private void AppEvents_AccountStatusChanged(AccountStatusEnum status, long bytesLeft, bool canRename)
		{
			// PAUSED and LIMIT_REACHED apply to any account, but ENDED counts only for a trial
			// account.
			if (status == AccountStatusEnum.PAUSED || (status == AccountStatusEnum.ENDED && AppConfig.Instance.IsTrialAccount()) || status == AccountStatusEnum.LIMIT_REACHED)
			{
				OpenDisabledAccountURLOnce();
			}
		}

		#region commands

		public void CmdBack(object sender, EventArgs ev)
		{
			// Navigation errors, such as having no history, are ignored.
			try { webbrowserControl.GoBack(); }
			catch (Exception) { }
		}

		public void CmdForward(object sender, EventArgs ev)
		{
			try { webbrowserControl.GoForward(); }
			catch (Exception) { }
		}

		private void CmdReload(object sender, EventArgs ev)
		{
			try { webbrowserControl.RefreshURL(); }
			catch (Exception) { }
		}

		private void CmdForum(object sender, EventArgs ev)
		{
			Open(GetForumURL());
		}

		private void CmdMember(object sender, EventArgs ev)
		{
			OpenLogin("https://www.zalrador.example/index.cfm?dl=memberarea");
		}

		private void CmdFAQ(object sender, EventArgs ev)
		{
			Open("http://www.zalrador.example/index.cfm?sClientPage=FAQ");
		}

		private void CmdSupport(object sender, EventArgs ev)
		{
			Open(Settings.UrlSupport);
		}

		private void CmdPartner(object sender, EventArgs ev)
		{
			Open(Partner.Instance.GetLinkURL());
		}
		#endregion

		private void Open(string url)
		{
			// An empty URL does nothing. A missing partner link ends here without changing the
			// page.
			if (StringUtil.IsEmpty(url))
			{
				return;
			}
			try
			{
				webbrowserControl.URL = url;
			}
			catch (Exception e)
			{
				AppLog.Log("Open URL", e);
			}
		}

		private void OpenLogin(string url)
		{
			if (AppConfig.Instance.IsAccountConfigured())
			{
				// Adds the login, and an MD5 of the lowercased platform user name, to a URL that
				// already has a query. Without a configured account, the plain URL is opened.
				url = url + "&user=" + AppConfig.Instance.GetLogin() + "&pass=" + MD5Util.GetMD5String(PlatformSpecific.Instance.GetUser().ToLower());
			}
			Open(url);
		}

		private void AppEvents_PartnerInfoChanged()
		{
			try
			{
				// Once the account page is shown, or the account is disabled, partner changes
				// leave the page as it is.
				if (isDisabledAccount || AccountStatusUpdater.Instance.IsAccountDisabled)
				{
					return;
				}
				// The event may arrive on another thread. Invoke blocks until InitStartPage
				// finishes on the UI thread.
				if (InvokeRequired)
				{
					Invoke(new ThreadStart(InitStartPage));
				}
				else
				{
					InitStartPage();
				}
			}
			catch
			{
			}
		}

		private void InitStartPage()
		{
			try
			{
				string url = Partner.Instance.GetLinkURL();
				string caption = Partner.Instance.GetLinkTitle();
				// With no partner link, the partner button is hidden and the forum opens.
				// Otherwise the button shows the partner's title and the link opens.
				if (StringUtil.IsEmpty(url))
				{
					bPartner.Text = null;
					bPartner.Visible = false;
					Open(GetForumURL());
				}
				else
				{
					bPartner.Text = caption;
					bPartner.Visible = true;
					Open(url);
				}
				// Repaints the toolbar so the partner button's new text and visibility show.
				toolbar.Invalidate();
			}
			catch
			{
			}
		}
	}
}
