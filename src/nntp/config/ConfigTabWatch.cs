/*
 * Configuration tab for mail notifications. CfgLoad first shows the values cached in AppConfig,
 * then a background thread fetches the settings from the server over RpcClient, caches them back
 * into AppConfig and redisplays them on the UI thread. The checkboxes chain the enabling of
 * controls: send-mail enables the address box and the daily box, and daily enables the hour list.
 * CfgSave validates the address and sends the settings to the server only when a field differs
 * from the loaded copy. The mail time is stored as the hour times 100.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

using NntpApp.util;

using NntpApp.nntp;
using NntpApp.nntp.watch;
using NntpApp.nntp.server;

namespace NntpApp.nntp.config
{
	public class ConfigTabWatch : ConfigTab
	{
		static XResource resources = new XResource("Config: Notifications");

		/// <summary>
		/// The last loaded or fetched settings. Save compares the controls against it and skips the
		/// save while it is null.
		/// </summary>
		private WatchConfig config;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxHour;
		private System.Windows.Forms.CheckBox checkBoxDaily;
		private System.Windows.Forms.Label labelMail;
		private System.Windows.Forms.TextBox textBoxMail;
		private System.Windows.Forms.CheckBox checkBoxSendMail;
		private System.ComponentModel.IContainer components = null;

		public ConfigTabWatch()
		{
			InitializeComponent();
			
			WinUtil.Translate(resources, new Control[] {
				this.checkBoxSendMail, this.labelMail, 
				this.checkBoxDaily, this.label1
			});
		}


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public override void CfgLoad() {
			this.config = new WatchConfig();
			
			// Without an account, the controls stay disabled as created, and no server fetch
			// happens.
			if (!AppConfig.Instance.IsAccountConfigured()) {
				return;
			}
			
			this.config.MailAddress = AppConfig.Instance.GetString("Notify.MailAddress", "");
			this.config.MailDaily = AppConfig.Instance.GetBool("Notify.Daily", false);
			this.config.MailTime = AppConfig.Instance.GetInt("Notify.MailTime", 0);
			this.config.NotifyMail = AppConfig.Instance.GetBool("Notify.Mail", false);
			ShowConfig();

			// The fetch runs off the UI thread, so the tab shows cached values until it finishes.
			ThreadUtil.StartThread("Notifications", new ThreadStart(this.DoLoad)); 
		}

		public override void CfgSave() {
			this.Save();
		}

		#region Windows.Forms controls
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxHour = new System.Windows.Forms.ComboBox();
			this.checkBoxDaily = new System.Windows.Forms.CheckBox();
			this.labelMail = new System.Windows.Forms.Label();
			this.textBoxMail = new System.Windows.Forms.TextBox();
			this.checkBoxSendMail = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(88, 136);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 11;
			this.label1.Text = "Uhr";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// comboBoxHour
			// 
			this.comboBoxHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxHour.Enabled = false;
			this.comboBoxHour.Items.AddRange(new object[] {
															  "0",
															  "1",
															  "2",
															  "3",
															  "4",
															  "5",
															  "6",
															  "7",
															  "8",
															  "9",
															  "10",
															  "11",
															  "12",
															  "13",
															  "14",
															  "15",
															  "16",
															  "17",
															  "18",
															  "19",
															  "20",
															  "21",
															  "22",
															  "23"});
			this.comboBoxHour.Location = new System.Drawing.Point(24, 136);
			this.comboBoxHour.Name = "comboBoxHour";
			this.comboBoxHour.Size = new System.Drawing.Size(56, 21);
			this.comboBoxHour.TabIndex = 4;
			// 
			// checkBoxDaily
			// 
			this.checkBoxDaily.Enabled = false;
			this.checkBoxDaily.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxDaily.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxDaily.Location = new System.Drawing.Point(24, 104);
			this.checkBoxDaily.Name = "checkBoxDaily";
			this.checkBoxDaily.Size = new System.Drawing.Size(452, 24);
			this.checkBoxDaily.TabIndex = 3;
			this.checkBoxDaily.Text = "Mails nur einmal am Tag versenden (nicht sofort)";
			this.checkBoxDaily.CheckedChanged += new System.EventHandler(this.checkBoxDaily_CheckedChanged);
			// 
			// labelMail
			// 
			this.labelMail.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelMail.Location = new System.Drawing.Point(24, 60);
			this.labelMail.Name = "labelMail";
			this.labelMail.Size = new System.Drawing.Size(88, 23);
			this.labelMail.TabIndex = 8;
			this.labelMail.Text = "E-Mail Adresse:";
			// 
			// textBoxMail
			// 
			this.textBoxMail.Enabled = false;
			this.textBoxMail.Location = new System.Drawing.Point(108, 56);
			this.textBoxMail.Name = "textBoxMail";
			this.textBoxMail.Size = new System.Drawing.Size(168, 20);
			this.textBoxMail.TabIndex = 2;
			// 
			// checkBoxSendMail
			// 
			this.checkBoxSendMail.Enabled = false;
			this.checkBoxSendMail.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxSendMail.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxSendMail.Location = new System.Drawing.Point(24, 24);
			this.checkBoxSendMail.Name = "checkBoxSendMail";
			this.checkBoxSendMail.Size = new System.Drawing.Size(496, 24);
			this.checkBoxSendMail.TabIndex = 1;
			this.checkBoxSendMail.Text = "Benachrichtigungen auch per Mail zuschicken:";
			this.checkBoxSendMail.CheckedChanged += new System.EventHandler(this.checkBoxSendMail_CheckedChanged);
			// 
			// ConfigTabWatch
			// 
			this.Controls.Add(this.textBoxMail);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBoxHour);
			this.Controls.Add(this.checkBoxDaily);
			this.Controls.Add(this.labelMail);
			this.Controls.Add(this.checkBoxSendMail);
			this.Name = "ConfigTabWatch";
			this.Load += new System.EventHandler(this.ConfigTabWatch_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		
		private void checkBoxSendMail_CheckedChanged(object sender, System.EventArgs e) {
			CheckEnabled();
			this.textBoxMail.Focus();
		}

		private void checkBoxDaily_CheckedChanged(object sender, System.EventArgs e) {
			CheckEnabled();
			this.comboBoxHour.Focus();
		}

		/// <summary>
		/// The hour list is enabled only when both checkboxes are checked.
		/// </summary>
		private void CheckEnabled() {
			bool mailOn = this.checkBoxSendMail.Checked;
			bool hourOn = this.checkBoxDaily.Checked;

			this.textBoxMail.Enabled = mailOn;
			this.checkBoxDaily.Enabled = mailOn;
			this.comboBoxHour.Enabled = mailOn ? hourOn : false;
		}

		/// <summary>
		/// Makes up to three attempts. An exception from the RPC call moves on to the next attempt.
		/// The first attempt that returns stops the loop, even with a null reply. If all three
		/// fail, the cached values stay shown. The busy state is cleared in every case.
		/// </summary>
		private void DoLoad() {
            WinUtil.SetBusy(this, true);
			try {
				for (int num = 0; num < 3; num ++) {
					try {
                        WatchConfig cfg;
                        using (RpcClient client = new RpcClient()) {
							cfg = client.WatchGetCfg();
						}
						if (cfg != null) {
							this.config = cfg;
                            AppConfig.Instance.Set("Notify.MailAddress", this.config.MailAddress);
                            AppConfig.Instance.SetBool("Notify.Daily", this.config.MailDaily);
                            AppConfig.Instance.Set("Notify.MailTime", this.config.MailTime);
                            AppConfig.Instance.SetBool("Notify.Mail", this.config.NotifyMail);
						}
					} catch {
						continue;
					}
					// Controls must be updated on the UI thread, hence Invoke.
					this.Invoke(new ThreadStart(this.ShowConfig));

					break;
				}
			} catch (Exception) {
			} finally {
				WinUtil.SetBusy(this, false);
			}
		}

		private void ShowConfig() {
			this.checkBoxSendMail.Enabled = true;
			this.checkBoxSendMail.Checked = this.config.NotifyMail;
			this.textBoxMail.Text = this.config.MailAddress;
			this.checkBoxDaily.Checked = this.config.MailDaily;
			// A MailTime of 1800 selects "18". Because of integer division, 1830 would also select
			// "18".
			this.comboBoxHour.SelectedItem = (this.config.MailTime / 100).ToString();

			this.textBoxMail.Focus();

			this.CheckEnabled();
		}
	
		/// <summary>
		/// Throws ConfigException pointing at the address box when mail is on and the address is
		/// invalid. Otherwise it sends the settings only when something changed.
		/// </summary>
		private void Save() {
			if (this.config == null) {
				return;
			}
			if (!AppConfig.Instance.IsAccountConfigured()) {
				return;
			}
			
			if (this.checkBoxSendMail.Checked 
				&& !MailUtil.IsValidAddress(this.textBoxMail.Text)) 
			{
				throw new ConfigException(resources.GetString("error_email"), 
					this.textBoxMail);
			}

			bool save = false;
			bool v;
			v = this.checkBoxSendMail.Checked;
			if (v != this.config.NotifyMail) {
				this.config.NotifyMail = v;
				save = true;
			}

			String s;
			// The trimmed text is compared, so adding only surrounding spaces does not count as a
			// change.
			s = this.textBoxMail.Text.Trim();
			if (s != this.config.MailAddress) {
				this.config.MailAddress = s;
				save = true;
			}
			v = this.checkBoxDaily.Checked;
			if (v != this.config.MailDaily) {
				this.config.MailDaily = v;
				save = true;
			}
			Object o = this.comboBoxHour.SelectedItem;
			if (o != null) {
				// Example: "7" becomes 700. Text that does not parse becomes 0.
				int i = StringUtil.ToInt(o.ToString(), 0) * 100;
				if (i != this.config.MailTime) {
					this.config.MailTime = i;
					save = true;
				}
			}
			// The language is copied on every call but does not by itself cause a save.
			this.config.Language = Settings.Language;
			if (!save) {
				return;
			}

            using (RpcClient rpc = new RpcClient()) {
				rpc.WatchSetCfg(this.config);
			}
		}

        /// <summary>
        /// Adjusts the layout of each label and control pair with the form's graphics context.
        /// </summary>
        private void ConfigTabWatch_Load(object sender, EventArgs e) {
			using (Graphics g = this.CreateGraphics()) {
				WinUtil.FixLayout(g, new object[] { 
					this.labelMail, this.textBoxMail
				});
				WinUtil.FixLayout(g, new object[] { 
					this.comboBoxHour, this.label1
				});
			}
		}

	}
}
