/*
 * Hosts a toolbar of image actions and forwards each click to an ArticleCommands object supplied
 * after construction. The constructor builds the toolbar control first and only then adds the five
 * buttons, because InitToolbar dereferences the toolbar field. The comments button starts hidden
 * and appears only after ShowComments is called. Every handler calls through the stored commands
 * object, so SetArticleCommands must run before the user can click anything.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.controls
{
	public class ImageButtonBar : UserControl
	{
		private XToolbarItem bSlideshow;
		private XToolbarItem bSelectAll;
		private XToolbarItem bSelectNone;
		private XToolbarItem bDownload;
		private XToolbarItem bComments;
		private ArticleCommands cmds;
		private System.ComponentModel.IContainer components;
		private XToolbar toolbar;
		private static XResource resources = new XResource("Image Toolbar");

		public ImageButtonBar()
		{
			InitializeComponent();
			InitToolbar();
			WinUtil.InitColors(this);
		}

		private void InitToolbar()
		{
			this.bSlideshow = this.toolbar.AddItem(resources["bSlideshow"], Images.Image, new EventHandler(this.bSlideshow_Click));
			this.bSelectAll = this.toolbar.AddItem(resources["bSelectAll"], Images.Check, new EventHandler(this.bSelectAll_Click));
			this.bSelectNone = this.toolbar.AddItem(resources["bSelectNone"], Images.Delete, new EventHandler(this.bSelectNone_Click));
			this.bDownload = this.toolbar.AddItem(resources["bDownload"], Images.DiskBlue, new EventHandler(this.bDownload_Click));
			// The comments label is read from a different resource section than the other four
			// buttons, and its handler is an anonymous delegate rather than a named method.
			this.bComments = this.toolbar.AddItem(new XResource("Filegroup Toolbar")["bComments"], Images.Comments, delegate{ CmdComments(); });
			this.bComments.Visible = false;
		}

		public void ShowComments()
		{
			this.bComments.Visible = true;
		}

		private void CmdComments()
		{
			// Nothing opens when the commands object reports no current thread.
			Filegroup fg = this.cmds.GetThread();
			if (fg != null)
			{
				ZalraDorUtil.OpenFilegroup(this.ParentForm, fg, FilegroupView.Comments);
			}
		}

		public void SetArticleCommands(ArticleCommands cmds)
		{
			this.cmds = cmds;
		}

		private void bSlideshow_Click(object sender, EventArgs e)
		{
			this.cmds.Slideshow();
		}

		private void bSelectNone_Click(object sender, EventArgs e)
		{
			this.cmds.SelectNone();
		}

		private void bSelectAll_Click(object sender, EventArgs e)
		{
			this.cmds.SelectAll();
		}

		private void bDownload_Click(object sender, EventArgs e)
		{
			this.cmds.DownloadArticles(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.toolbar = new NntpApp.controls.XToolbar();
			base.SuspendLayout();

			this.toolbar.BackColor = System.Drawing.SystemColors.Control;
			this.toolbar.BoundsSpacing = 2;
			this.toolbar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolbar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.toolbar.ItemSpacing = 10;
			this.toolbar.Location = new System.Drawing.Point(0, 0);
			this.toolbar.MarginBottom = 5;
			this.toolbar.MarginLeft = 10;
			this.toolbar.MarginRight = 10;
			this.toolbar.MarginTop = 5;
			this.toolbar.Name = "toolbar";
			this.toolbar.Size = new System.Drawing.Size(808, 22);
			this.toolbar.TabIndex = 0;

			this.Controls.Add(this.toolbar);
			this.Name = "ImageButtonBar";
			this.Size = new System.Drawing.Size(808, 22);
			base.ResumeLayout(false);
		}
	}
}
