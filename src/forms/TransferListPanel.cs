/*
 * A user control that fills itself with one QueuePanel, anchored on all four sides so it resizes
 * with the control, and reports itself as the queue config target.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;
using NntpApp.nntp.config;

namespace NntpApp.forms {
	public class TransferListPanel : UserControl, IConfigTargetTab {
        QueuePanel queuePanel;
        Container components = null;

		public TransferListPanel() {
			InitializeComponent();
            WinUtil.InitColors(this);
		}

		protected override void Dispose( bool disposing ) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
            this.queuePanel = new QueuePanel();
            this.SuspendLayout();
            // 
            // queuePanel
            // 
            this.queuePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.queuePanel.BackColor = System.Drawing.SystemColors.Control;
            this.queuePanel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.queuePanel.Location = new System.Drawing.Point(0, 0);
            this.queuePanel.Name = "queuePanel";
            this.queuePanel.Size = new System.Drawing.Size(584, 328);
            this.queuePanel.TabIndex = 0;
            // 
            // TransferListPanel
            // 
            this.Controls.Add(this.queuePanel);
            this.Name = "TransferListPanel";
            this.Size = new System.Drawing.Size(584, 328);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Always returns ConfigTarget.Queue, as the IConfigTargetTab contract asks; the panel
        /// keeps no other state.
        /// </summary>
        public ConfigTarget GetConfigTarget() {
            return ConfigTarget.Queue;
        }

	}
}
