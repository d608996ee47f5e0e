/*
 * A user control showing a toolbar of four buttons (open, comments, download and preview) that act
 * on the filegroups last passed to SetThread or SetThreads. Those calls store the selection, keep
 * its first entry as the current filegroup and enable each button from the selection's size, IDs
 * and download-wizard state. Each handler checks the stored selection again before opening a view,
 * form or preview.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using NntpApp.controls;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.autodl;
using NntpApp.nntp.server;

namespace NntpApp.forms
{
    public class ThreadButtonBar : UserControl
    {
        /// <summary>
        /// Supplies the button captions, looked up by the button field names.
        /// </summary>
        private static XResource resources = new XResource("Filegroup Toolbar");

        private bool downloadWizardEnabled = false;
        /// <summary>
        /// First entry of the current selection, or null when nothing is selected.
        /// </summary>
        private Filegroup thread = null;
        private List<Filegroup> threads = new List<Filegroup>();

        private XToolbar toolbar;
        private IContainer components;
        private XToolbarItem bOpen;
        private XToolbarItem bComments;
        private XToolbarItem bDownload;
        private XToolbarItem bPreview;

        public ThreadButtonBar()
        {
            InitializeComponent();
            InitToolbar();
        }

        /// <summary>
        /// Every button starts disabled until a selection is set.
        /// </summary>
        private void InitToolbar()
        {
            bOpen = toolbar.AddItem(resources["bOpen"], Images.Documents, CmdOpen);
            bOpen.Enabled = false;

            bComments = toolbar.AddItem(resources["bComments"], Images.Comments, CmdComments);
            bComments.Enabled = false;

            bDownload = toolbar.AddItem(resources["bDownload"], Images.MagicWand, CmdDownload);
            bDownload.Enabled = false;

            bPreview = toolbar.AddItem(resources["bPreview"], Images.MediaPlay, CmdPreview);
            bPreview.Enabled = false;

            GraphicsUtil.InitDefaultToolbar(toolbar);
        }

        /// <summary>
        /// A null filegroup becomes an empty list, which clears the selection.
        /// </summary>
        public void SetThread(Filegroup filegroup)
        {
            List<Filegroup> list = new List<Filegroup>();
            if(filegroup != null)
                list.Add(filegroup);

            SetThreads(list);
        }

        /// <summary>
        /// The list is kept by reference, not copied, so later changes the caller makes to it are
        /// seen by the handlers.
        /// </summary>
        public void SetThreads(List<Filegroup> threads)
        {
            if (threads.Count == 0)
                thread = null;
            else
                thread = threads[0];

            this.threads = threads;

            // Download is enabled if at least one selected filegroup allows the download wizard,
            // even in a multi-selection.
            bool dlEnabled = ListUtil.ContainsAny(threads, delegate(Filegroup f) { return f.IsDownloadWizardEnabled(); });
            bool singleSelected = threads.Count == 1;

            bOpen.Enabled = singleSelected;
            bDownload.Enabled = dlEnabled;
            // The singleSelected test comes first, so thread is never dereferenced when the list
            // is empty.
            bComments.Enabled = singleSelected && thread.FilegroupID > 0;
            bPreview.Enabled = singleSelected && thread.FilegroupID > 0;

            this.downloadWizardEnabled = dlEnabled;
            toolbar.Invalidate();
        }

        private void CmdOpen(object obj, EventArgs ar)
        {
            if (thread != null)
                ZalraDorUtil.OpenFilegroup(ZalraDor.Instance, thread, false, true);
        }

        /// <summary>
        /// One filegroup opens its download view; two or more go to the wizard selection form.
        /// </summary>
        private void CmdDownload(object obj, EventArgs arg)
        {
            if (threads.Count < 1) return;

            // The account check is skipped when OnlyUploadFilegroups returns true for the
            // selection.
            if (!NntpUtil.OnlyUploadFilegroups(threads))
            {
                if (!AppCommandsWindows.Instance.CheckAccountConfigured())
                    return;
            }

            if (threads.Count == 1)
            {
                ZalraDorUtil.OpenFilegroup(ParentForm, threads[0], FilegroupView.Download);
            }
            else
            {
                // Passes a copy, so the form's list is separate from the one this control holds.
                new DownloadWizardSelectForm(new List<Filegroup>(threads)).Show();
            }
        }

        private void CmdComments(object obj, EventArgs arg)
        {
            if (thread != null && thread.FilegroupID != 0)
                ZalraDorUtil.OpenFilegroup(this, thread, FilegroupView.Comments);
        }

        private void CmdPreview(object obj, EventArgs arg)
        {
            if (thread != null && thread.FilegroupID != 0)
            {
                // Filegroups flagged as uploads are previewed without the account check.
                if (!thread.FlagUpload)
                {
                    if (!AppCommandsWindows.Instance.CheckAccountConfigured())
                        return;
                }

                AppCommandsWindows.Instance.DoFilegroupPreview(thread.FilegroupID, thread.Newsgroup);
            }
        }

        /// <summary>
        /// Disposes the designer's component container, when one exists, before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.toolbar = new NntpApp.controls.XToolbar();
            this.SuspendLayout();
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
            this.toolbar.Size = new System.Drawing.Size(824, 36);
            this.toolbar.TabIndex = 0;
            // 
            // ThreadButtonBar
            // 
            this.Controls.Add(this.toolbar);
            this.Name = "ThreadButtonBar";
            this.Size = new System.Drawing.Size(824, 36);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
