/*
 * A dialog that, when it loads, gets per-version update counts from the update monitor server and
 * shows version, percentage and a progress bar for each. Versions with fewer than 20 reports are
 * dropped before the percentages are worked out, so the shares add up over the remaining versions
 * only. The form disposes itself when it is closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using System.Management;

namespace NntpApp.nntp.update
{
    public class UpdateStatisticsForm : Form
    {
        private TableUpdateStat table;
        private Button buttonOK;
        private System.ComponentModel.Container components = null;

        public UpdateStatisticsForm()
        {
            InitializeComponent();
            
            Icon = ZalraDor.AppIcon;

            // The columns cannot be sorted, and only the first has a header. The third draws a
            // progress bar from the percentage.
            Table<UpdateStat>.Column col = table.AddColumn("version", "Version", 50);
            col.AddText(colVersion);            
            col.CanSort = false;

            col = table.AddColumn("info1", "", 80);
            col.AddText(colInfo);            
            col.CanSort = false;
            
            col = table.AddColumn("percent", "", 100);
            col.AddTextStyle(colPercent);
            col.CanSort = false;

            WinUtil.InitColors(this);
        }               

        private string colVersion(UpdateStat stat) { return stat.Version; }
        private string colInfo(UpdateStat stat) { return stat.Percent + "%"; }
        private string colInfo2(UpdateStat stat) { return stat.Count.ToString(); }
        private Table<UpdateStat>.TextStyle colPercent(UpdateStat stat)
        {
            Table<UpdateStat>.TextStyle style = new Table<UpdateStat>.TextStyle();
            // Shares below 2 percent get no progress value.
            if (stat.Percent >= 2) style.Progress = stat.Percent;
            return style;
        }                                         
        protected override void Dispose( bool disposing )
        {            
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
        	this.table = new NntpApp.controls.TableUpdateStat();
        	this.buttonOK = new System.Windows.Forms.Button();
        	this.SuspendLayout();
        	// 
        	// table
        	// 
        	this.table.Anchor = ( (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right) );
        	this.table.BackColor = System.Drawing.SystemColors.Control;
        	this.table.CanChangeSelection = true;
        	this.table.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F );
        	this.table.HeaderHeight = 18;
        	this.table.ItemHeight = 16;
        	this.table.Location = new System.Drawing.Point( 4, 4 );
        	this.table.Name = "table";
        	this.table.ScrollBarAlwaysVisible = false;
        	this.table.SelectionMode = System.Windows.Forms.SelectionMode.None;
        	this.table.Size = new System.Drawing.Size( 408, 292 );
        	this.table.TabIndex = 0;
        	// 
        	// buttonOK
        	// 
        	this.buttonOK.Anchor = ( (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)) );
        	this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        	this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
        	this.buttonOK.Location = new System.Drawing.Point( 336, 304 );
        	this.buttonOK.Name = "buttonOK";
        	this.buttonOK.TabIndex = 1;
        	this.buttonOK.Text = "OK";
        	this.buttonOK.Click += new System.EventHandler( this.buttonOK_Click );
        	// 
        	// UpdateStatisticsForm
        	// 
        	this.AcceptButton = this.buttonOK;
        	this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
        	this.CancelButton = this.buttonOK;
        	this.ClientSize = new System.Drawing.Size( 416, 338 );
        	this.Controls.Add( this.buttonOK );
        	this.Controls.Add( this.table );
        	this.MaximizeBox = false;
        	this.Name = "UpdateStatisticsForm";
        	this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        	this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        	this.Text = "Versions";
        	this.Load += new System.EventHandler( this.UpdateStatisticsForm_Load );
        	this.Closed += new System.EventHandler( this.UpdateStatisticsForm_Closed );
        	this.ResumeLayout( false );
        }                
        #endregion

		private void UpdateStatisticsForm_Load(object sender, EventArgs e)
		{
			try
			{
				WinUtil.SetBusy(this, true);
				try
				{
					using (RpcClient client = new RpcClient (RpcClient.ServerType.UpdateMonitor))
					{
						List<UpdateStat> stats = client.GetUpdateStat();
						stats = Filter(stats, 20);
						
						// Example: counts 30 and 10 give a total of 40, so 75 and 25 percent. Max
						// keeps the divisor at least 1 when no version passes the filter, which
						// avoids dividing by zero.
						int total = 0;
						foreach (UpdateStat stat in stats)
						{
							total += stat.Count;
						}
						total = Math.Max (total, 1);					
						foreach (UpdateStat stat in stats) {
							stat.Percent = (int)Math.Round(stat.Count*100.0/total);
						}								
						table.Items = stats;
						table.Refresh();
					}
				}
				finally
				{
					WinUtil.SetBusy(this, false);
				}
			}
			catch (Exception ex)
			{
				// A failure in the call or the calculation shows the full exception text and
				// closes the dialog. The busy state has already been reset by the finally block.
				MessageBox.Show(this, ex.ToString());
				Close();
			}
		}
		
		private List<UpdateStat> Filter (List<UpdateStat> stats, int minCount)
		{
			List<UpdateStat> ret = new List<UpdateStat>();
			foreach (UpdateStat stat in stats) {
				if (stat.Count >= minCount) ret.Add(stat);
			}
			return ret;
		}

		/// <summary>
		/// Releases the form and its components as soon as it closes, so the same instance cannot
		/// be shown again.
		/// </summary>
		private void UpdateStatisticsForm_Closed(object sender, EventArgs e)
		{
			Dispose();
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			Close();
		}
    }
}
