/*
 * Shows a live table of news servers that a 200 ms timer refreshes, and the timer's Elapsed
 * handler runs on the form's thread because SynchronizingObject is set. Each tick re-reads the
 * server list, rebuilds the per-group weight totals and the byte total in the sum fields, then
 * hands the list to the table. The column callbacks read those totals while painting, so the
 * totals must be ready before Refresh. A double-click on a row toggles that server's enabled
 * state. The buttons and the checkbox pass straight through to the server list and to Settings.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;

using NntpApp.controls;
using NntpApp.util;
using NntpApp.nntp;

namespace NntpApp.nntp.server
{
	public class ProviderInfoForm : System.Windows.Forms.Form 
	{
		private NntpApp.controls.TableNewsServer table;
		private System.Windows.Forms.CheckBox checkBoxPipelining;

		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.Button buttonReload;
		private System.Timers.Timer timer;
		private System.ComponentModel.Container components;

		/// <summary>
		/// Totals for each server group (upload, flatrate, other), zeroed and rebuilt on every
		/// timer tick; the percent columns divide a server's weight by the total of its own group
		/// only.
		/// </summary>
		private int sumWeightNormal = 0;
		private int sumWeightFlat = 0;
		private int sumWeightUpload = 0;
		private int sumWeightSpeedNormal = 0;
		private int sumWeightSpeedFlat = 0;
		private int sumWeightSpeedUpload = 0;
		/// <summary>
		/// Downloaded bytes over every listed server, the denominator of the Downloaded column's
		/// share.
		/// </summary>
		private long sumBytes = 0;
		private System.Windows.Forms.Button buttonResetDL;

		public ProviderInfoForm()
		{
			InitializeComponent();
			InitTable();

			this.Icon = NntpApp.forms.ZalraDor.Instance.Icon;
			WinUtil.InitColors(this);
		}

		private void InitTable()
		{
			// Every column is fixed in place and unsortable; its cell text comes from the
			// callbacks below, called per server at paint time.
			Table<NewsServer>.Column col = table.AddColumn("enable", "Enabled", 50);
			col.AddText(new Table<NewsServer>.GetText(colEnable));
			col.CanMove = false;
			col.CanSort = false;

			col = table.AddColumn("name", "Name", 120);
			col.AddTextStyle(new Table<NewsServer>.GetTextStyle(colName));
			col.CanMove = false;
			col.CanSort = false;

			col = table.AddColumn("address", "Address", 120);
			col.AddText(new Table<NewsServer>.GetText(colAddress));
			col.CanMove = false;
			col.CanSort = false;

			col = table.AddColumn("port", "Port", 40);
			col.AddText(new Table<NewsServer>.GetText(colPort));
			col.CanMove = false;
			col.CanSort = false;

			col = table.AddColumn("ssl", "SSL", 50);
			col.AddText(new Table<NewsServer>.GetText(colSSL));
			col.CanMove = false;
			col.CanSort = false;

			col = table.AddColumn("percent", "Percent", 70);
			col.AddText(new Table<NewsServer>.GetText(colPercent));
			col.CanMove = false;
			col.CanSort = false;

			col = table.AddColumn("percent2", "Percent *", 70);
			col.AddText(new Table<NewsServer>.GetText(colPercentSpeed));
			col.CanMove = false;
			col.CanSort = false;

			col = table.AddColumn("speed", "Speed", 70);
			col.AddText(new Table<NewsServer>.GetText(colSpeed));
			col.CanMove = false;
			col.CanSort = false;

			col = table.AddColumn("bytes", "Downloaded", 70);
			col.AddTextStyle(new Table<NewsServer>.GetTextStyle(colBytes));
			col.CanMove = false;
			col.CanSort = false;

			col = table.AddColumn("connections", "Connections", 80);
			col.AddText(new Table<NewsServer>.GetText(colConnections));
			col.CanMove = false;
			col.CanSort = false;

			// Called only once all columns exist, so the configuration stored under this key has
			// columns to apply to.
			table.LoadConfig("ProviderInfoForm_2");
		}

		/// <summary>
		/// Disabled is tested first, so gray wins over blue (upload) and dark red (flatrate), and
		/// upload wins over flatrate, the same order the sums are grouped in.
		/// </summary>
		private XTextStyle colName(NewsServer server)
		{
			XTextStyle style = new XTextStyle(server.Name);
			if (!NewsServerList.Instance.IsEnabled(server.ID)) {
				style.Color = XColor.DarkGray;
			} else if (server.UploadServer) {
				style.Color = XColor.Blue;
			} else if (server.Flatrate) {
				style.Color = XColor.DarkRed;
			}
			return style;
		}

		private string colEnable(object obj)
		{
			if (!NewsServerList.Instance.IsEnabled(((NewsServer)obj).ID)) {
				return "No";
			}			
			return "Yes";
		}

		/// <summary>
		/// Only the first address is shown; a server with no address shows a dash, as the port
		/// column does.
		/// </summary>
		private string colAddress(NewsServer server)
		{
			var addrs = server.Addresses;
			if (addrs.Count == 0) return "-";
			return addrs[0].Host;
		}

		private string colPort(object obj)
		{
			var addrs = ((NewsServer)obj).Addresses;
			if (addrs.Count == 0) return "-";
			return addrs[0].Port.ToString();
		}

		private string colSSL(object obj)
		{
			var addrs = ((NewsServer)obj).Addresses;
			if (addrs.Count > 0 && addrs[0].SSL) return "SSL";
			return "No";
		}

		/// <summary>
		/// Share of weight within the server's group, by integer division, so it truncates: three
		/// servers of weight 1 show 33% each. A group whose total is zero shows 0% rather than
		/// dividing by zero.
		/// </summary>
		private string colPercent(object obj)
		{
			NewsServer server = (NewsServer)obj;

			long sumWeight;
			if (server.UploadServer) {
				sumWeight = this.sumWeightUpload;
			} else if (server.Flatrate) {
				sumWeight = this.sumWeightFlat;
			} else {
				sumWeight = this.sumWeightNormal;
			}

			int percent = (int)(sumWeight > 0 ? (server.Weight * 100 / sumWeight) : 0);
			return percent + "%";
		}

		/// <summary>
		/// Works like colPercent but uses WeightSpeed and the matching speed totals, giving the
		/// starred column.
		/// </summary>
		private string colPercentSpeed(object obj)
		{
			NewsServer server = (NewsServer)obj;
			
			long sumWeight;
			if (server.UploadServer) {
				sumWeight = this.sumWeightSpeedUpload;
			} else if (server.Flatrate) {
				sumWeight = this.sumWeightSpeedFlat;
			} else {
				sumWeight = this.sumWeightSpeedNormal;
			}

			int percent = (int)(sumWeight > 0 ? (server.WeightSpeed * 100 / sumWeight) : 0);
			return percent + "%";
		}	

		private string colSpeed(object obj)
		{
			NewsServer server = (NewsServer)obj;
			double speed = NewsServerList.Instance.GetSpeed(server.ID);

			// Dividing by 125 (8 bits over 1000) reads the speed as bytes per second, so 12500
			// shows as 100 kbit/s.
			return Math.Round(speed / 125d) + " kbit/s";
		}

		private XTextStyle colBytes(NewsServer server)
		{
			long bytesDownloaded = NewsServerList.Instance.GetDownloadedBytes(server.ID);
			XTextStyle style = NntpUtil.FormatSizeStyle(bytesDownloaded);
			style.Align = -1;

			// The product is integer-divided before Math.Round, so 2 of 3 bytes gives 66%, not
			// 67%. The sum dates from the last tick but this count is read now, so the result can
			// pass 100, hence the cap.
			int percent = (int)Math.Round(this.sumBytes > 0 ? (bytesDownloaded * 100 / this.sumBytes) : 0d);
			if (percent > 100) percent = 100;
			style.Text = percent + "%  (" + style.Text + ")";
			return style;
		}
		
		private string colConnections(object obj)
		{
			NewsServer server = (NewsServer)obj;
			// Shown as active connections over all pooled connections for this server.
			NntpConnectionPool.Statistics stats = NntpConnectionPool.Instance.GetStatistics(server);
			return stats.ActiveConnections + " / " + stats.AllConnections;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form Designer generierter Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.table = new NntpApp.controls.TableNewsServer();
			this.checkBoxPipelining = new System.Windows.Forms.CheckBox();
			this.labelInfo = new System.Windows.Forms.Label();
			this.buttonReload = new System.Windows.Forms.Button();
			this.timer = new System.Timers.Timer();
			this.buttonResetDL = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.timer)).BeginInit();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
			this.table.BackColor = System.Drawing.SystemColors.Control;
			this.table.CanChangeSelection = true;
			this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.table.HeaderHeight = 18;
			this.table.ItemHeight = 16;
			this.table.Location = new System.Drawing.Point(8, 8);
			this.table.Name = "table";
			this.table.ScrollBarAlwaysVisible = false;
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.table.Size = new System.Drawing.Size(856, 272);
			this.table.TabIndex = 0;
			this.table.DoubleClickItem += new Table<NewsServer>.ClickItemHandler(this.table_DoubleClickItem);
			// 
			// checkBoxPipelining
			// 
			this.checkBoxPipelining.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.checkBoxPipelining.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxPipelining.Location = new System.Drawing.Point(216, 288);
			this.checkBoxPipelining.Name = "checkBoxPipelining";
			this.checkBoxPipelining.Size = new System.Drawing.Size(120, 24);
			this.checkBoxPipelining.TabIndex = 1;
			this.checkBoxPipelining.Text = "Enable pipelining";
			this.checkBoxPipelining.CheckedChanged += new System.EventHandler(this.checkBoxPipelining_CheckedChanged);
			// 
			// labelInfo
			// 
			this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
			this.labelInfo.Location = new System.Drawing.Point(352, 288);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(504, 23);
			this.labelInfo.TabIndex = 2;
			this.labelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonReload
			// 
			this.buttonReload.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.buttonReload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonReload.Location = new System.Drawing.Point(8, 288);
			this.buttonReload.Name = "buttonReload";
			this.buttonReload.Size = new System.Drawing.Size(80, 23);
			this.buttonReload.TabIndex = 3;
			this.buttonReload.Text = "Reload List";
			this.buttonReload.Click += new System.EventHandler(this.buttonReload_Click);
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Interval = 200;
			this.timer.SynchronizingObject = this;
			this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_Elapsed);
			// 
			// buttonResetDL
			// 
			this.buttonResetDL.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.buttonResetDL.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonResetDL.Location = new System.Drawing.Point(96, 288);
			this.buttonResetDL.Name = "buttonResetDL";
			this.buttonResetDL.Size = new System.Drawing.Size(104, 23);
			this.buttonResetDL.TabIndex = 4;
			this.buttonResetDL.Text = "Reset Downloaded";
			this.buttonResetDL.Click += new System.EventHandler(this.buttonResetDL_Click);
			// 
			// ProviderInfoForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(872, 326);
			this.Controls.Add(this.buttonResetDL);
			this.Controls.Add(this.buttonReload);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.checkBoxPipelining);
			this.Controls.Add(this.table);
			this.Name = "ProviderInfoForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Providers";
			this.Load += new System.EventHandler(this.ProviderInfoForm_Load);
			this.Closed += new System.EventHandler(this.ProviderInfoForm_Closed);
			((System.ComponentModel.ISupportInitialize)(this.timer)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The timer is stopped and disposed before the form, so no further tick reaches a disposed
		/// table.
		/// </summary>
		private void ProviderInfoForm_Closed(object sender, EventArgs e)
		{
			this.timer.Stop();
			this.timer.Dispose();
			this.Dispose();
		}

		private void ProviderInfoForm_Load(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Sums are reset and rebuilt from the fresh list before the table is refreshed, because
		/// the percent and Downloaded callbacks read them while painting; the upload-then-flatrate
		/// test order must match theirs.
		/// </summary>
		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			List<NewsServer> list = NewsServerList.Instance.GetListNoWait();

			sumWeightNormal = 0;
			sumWeightFlat = 0;
			sumWeightUpload = 0;
			sumWeightSpeedNormal = 0;
			sumWeightSpeedFlat = 0;
			sumWeightSpeedUpload = 0;

			this.sumBytes = 0;
			foreach (NewsServer server in list) {
				if (server.UploadServer) {
					sumWeightUpload += server.Weight;
					sumWeightSpeedUpload += server.WeightSpeed;
				} else if (server.Flatrate) {
					sumWeightFlat += server.Weight;
					sumWeightSpeedFlat += server.WeightSpeed;
				} else {
					sumWeightNormal += server.Weight;
					sumWeightSpeedNormal += server.WeightSpeed;
				}
				
				this.sumBytes += NewsServerList.Instance.GetDownloadedBytes(server.ID);
			}
			
			table.Items = list;
			table.Refresh();

			labelInfo.Text = "Speedparam: " + Math.Round(NewsServerList.Instance.AdjustSpeedParam * 100) + "%";
			// Re-read on each tick so outside changes show here; setting an unchanged value raises
			// no CheckedChanged, and a changed one is only written straight back to Settings.
			checkBoxPipelining.Checked = Settings.EnablePipelining;
		}

		/// <summary>
		/// A double-click on any cell flips that server's enabled flag; the next tick shows the new
		/// state.
		/// </summary>
		private void table_DoubleClickItem(object item, int index, string column)
		{
			NewsServer server = (NewsServer)item;
			NewsServerList.Instance.SetEnabled(server.ID, !NewsServerList.Instance.IsEnabled(server.ID));
		}

		private void buttonReload_Click(object sender, EventArgs e)
		{
			// The table only shows the reloaded list on a later tick, not here.
			NewsServerList.Instance.ForceReload();
		}

		private void checkBoxPipelining_CheckedChanged(object sender, EventArgs e)
		{
			Settings.EnablePipelining = checkBoxPipelining.Checked;
		}

		private void buttonResetDL_Click(object sender, EventArgs e)
		{
			NewsServerList.Instance.ResetDownloaded();
		}
	}
}
