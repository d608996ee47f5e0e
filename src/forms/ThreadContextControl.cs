/*
 * Builds a context menu for lists of file groups and runs its commands on whatever the selection
 * source returns. Each time the menu opens, ctxMenu_Opening pulls the current selection into
 * threads and enables the items to match it. The click handlers then read that stored list, most
 * of them only its first entry. The owning list must call SetSelectionSource and attach ctxMenu
 * itself, since this control only holds the menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.nntp.autodl;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// The context menu of file group lists (ctxMenu): open, open the newsgroup, comments,
	/// download and copy link, for the file groups the selection source returns when the menu
	/// opens. The control itself stays hidden.
	/// </summary>
	public class ThreadContextControl : UserControl
	{
		/// <summary>
		/// Called on every menu opening; returning null or an empty list keeps the menu closed.
		/// </summary>
		public delegate List<Filegroup> SelectionSource();

		private static XResource resources = new XResource("Thread Context Menu");

		public ContextMenuStrip ctxMenu;
		private ToolStripMenuItem miOpen;
		private ToolStripMenuItem miOpenNewsgroup;
		private ToolStripMenuItem miComments;
		private ToolStripMenuItem miDownload;
		private ToolStripMenuItem miCopyLink;

		private SelectionSource selectionSource;
		/// <summary>
		/// The selection captured at the last opening; never null, and the handlers run only after
		/// an opening that found at least one group.
		/// </summary>
		private List<Filegroup> threads = new List<Filegroup>();
		private bool openNewsgroupVisible = true;

		public ThreadContextControl()
		{
			ctxMenu = new ContextMenuStrip();
			// Open, Open newsgroup, Comments and Copy link act on threads[0] alone, so
			// ctxMenu_Opening enables them only for a single selection.
			miOpen = AddItem("miOpen", "Open", Images.Documents, delegate { ZalraDorUtil.OpenFilegroup(ZalraDor.Instance, threads[0], false, true); });
			miOpenNewsgroup = AddItem("miOpenNewsgroup", "Open newsgroup", Images.Newsgroup, delegate { AppCommandsWindows.Instance.OpenNewsgroup(threads[0].Newsgroup); });
			miComments = AddItem("miComments", "Comments", Images.Comments, delegate { ZalraDorUtil.OpenFilegroup(ZalraDor.Instance, threads[0], FilegroupView.Comments); });
			miDownload = AddItem("miDownload", "Download", Images.MagicWand, delegate { Download(); });
			ctxMenu.Items.Add(new ToolStripSeparator());
			miCopyLink = AddItem("miCopyLink", "Copy link", Images.Copy, delegate { ZalradorLinkUtil.CopyThreadLink(threads[0]); });
			ctxMenu.Opening += new CancelEventHandler(ctxMenu_Opening);
			// The control carries the menu and is never shown itself.
			Visible = false;
		}

		private ToolStripMenuItem AddItem(string key, string text, Image image, EventHandler onClick)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text, image, onClick);
			WinUtil.Translate(resources, item, key);
			ctxMenu.Items.Add(item);
			return item;
		}

		/// <summary>
		/// Read at each opening; false removes Open newsgroup from the menu (Available) rather than
		/// only greying it out.
		/// </summary>
		public bool OpenNewsgroupVisible
		{
			get { return openNewsgroupVisible; }
			set { openNewsgroupVisible = value; }
		}

		public void SetSelectionSource(SelectionSource source)
		{
			this.selectionSource = source;
		}

		private void ctxMenu_Opening(object sender, CancelEventArgs e)
		{
			// Without a source the menu behaves as if nothing were selected and is cancelled
			// below.
			threads = selectionSource != null ? selectionSource() : new List<Filegroup>();
			if (threads == null || threads.Count == 0)
			{
				// Reset so that a null from the source never reaches the handlers.
				threads = new List<Filegroup>();
				e.Cancel = true;
				return;
			}
			// With two groups selected, single is false and only Download can be enabled.
			bool single = threads.Count == 1;
			Filegroup thread = threads[0];
			miOpen.Enabled = single;
			miOpenNewsgroup.Available = openNewsgroupVisible;
			miOpenNewsgroup.Enabled = single && StringUtil.IsNotEmpty(thread.Newsgroup);
			miComments.Enabled = single && thread.FilegroupID > 0;
			// Download needs just one group in the selection whose download wizard is enabled, and
			// works on several.
			miDownload.Enabled = ListUtil.ContainsAny(threads, delegate(Filegroup f) { return f.IsDownloadWizardEnabled(); });
			miCopyLink.Enabled = single;
		}

		/// <summary>
		/// As the file group toolbar does: one group opens in its download view, several go
		/// through the selection dialog.
		/// </summary>
		private void Download()
		{
			// The account check is skipped when NntpUtil.OnlyUploadFilegroups holds for the
			// selection; otherwise an unconfigured account stops here.
			if (!NntpUtil.OnlyUploadFilegroups(threads) && !AppCommandsWindows.Instance.CheckAccountConfigured())
				return;
			if (threads.Count == 1)
				ZalraDorUtil.OpenFilegroup(ZalraDor.Instance, threads[0], FilegroupView.Download);
			else
				new DownloadWizardSelectForm(new List<Filegroup>(threads)).Show();
		}
	}
}
