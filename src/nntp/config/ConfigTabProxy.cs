/*
 * Settings tab for the proxy server. CfgLoad fills the controls from
 * AppConfig.Instance.ProxyConfig, and CfgSave validates them, writes them back and saves.
 * CfgSwitch also calls CfgSave. The test link saves first and then starts a TestThread, which runs
 * an RpcClient test on a background thread and reports through tab.Invoke to SetTestStatus. At
 * most one test is tracked. CancelTestThread clears the label and drops that test on save, in
 * SetProxyType, on dispose and before a new test starts.
 */
namespace NntpApp.nntp.config
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Threading;
	using System.Windows.Forms;
	
	using NntpApp.util;
	using NntpApp.nntp.proxy;
	using NntpApp.nntp.server;
	
	public class ConfigTabProxy : ConfigTab
	{
		private ProxyConfig config = null;
		/// <summary>
		/// Pairs a ProxyType with its localized label; ToString gives the text the combo box shows.
		/// </summary>
		private class ProxyTypeWrapper
		{
			public ProxyType ProxyType;
			private string text;
			
			public ProxyTypeWrapper(ProxyType type, string text)
			{
				this.ProxyType = type;
				this.text = text;
			}
			
			public override String ToString()
			{
				return text;
			}
		}
		
		/// <summary>
		/// Runs one connection test. Cancellation is only a volatile flag, so a blocking Test call
		/// is not interrupted, but once the flag is set every message becomes an empty string.
		/// </summary>
		private class TestThread
		{
			private delegate void SetStatusDlg(string status, bool isError);
			
			private ConfigTabProxy tab;
			private volatile bool canceled;
			
			public TestThread(ConfigTabProxy tab)
			{
				this.tab = tab;
				
				// tab is assigned before the thread starts because Run reaches it through
				// SetStatus.
				ThreadUtil.StartThread("ProxyTest", new ThreadStart(Run));
			}
			
			public void Cancel()
			{
				canceled = true;
			}
			
			private void Run()
			{
				try
				{
					if (IsCanceled())
					{
						return;
					}
					
					Program.SetLanguage();
					
					SetStatus(resources["test_start"], false);
					
					RpcClient.TestResultEnum ret;
					
					bool accountConfigured = AppConfig.Instance.IsAccountConfigured();
					// With an account configured, the default server is tested; otherwise a
					// NntpProxyTest server is used.
					if (accountConfigured)
					{
						using (RpcClient server = new RpcClient())
						{
							ret = server.Test();
						}
					}
					else
					{
						using (RpcClient server = new RpcClient(RpcClient.ServerType.NntpProxyTest))
						{
							ret = server.Test();
						}
					}
					
					if (IsCanceled())
					{
						return;
					}
					
					// Without an account, plain ConfigOk counts as full success. For example,
					// ConfigOk becomes ConfigOkNntpRetryOk and shows test_success.
					if (!accountConfigured && ret == RpcClient.TestResultEnum.ConfigOk)
					{
						ret = RpcClient.TestResultEnum.ConfigOkNntpRetryOk;
					}
					
					// ConfigOk shows the test_account text in the error colour, and ConnectFail
					// shows test_error. Any other result leaves the test_start text in place.
					if (ret == RpcClient.TestResultEnum.ConfigOk)
					{
						SetStatus(resources.TranslateAppName(resources.GetString("test_account"), false), true);
					}
					else if (ret == RpcClient.TestResultEnum.ConnectFail)
					{
						SetStatus(resources.GetString("test_error"), true);
					}
					else if (ret == RpcClient.TestResultEnum.ConfigOkNntpRetryOk)
					{
						SetStatus(resources.GetString("test_success"), false);
					}
				}
				catch (Exception ex)
				{
					if (IsCanceled())
					{
						return;
					}
					SetStatus(resources.GetString("test_error") + " (" + ex.Message + ")", true);
				}
				finally
				{
					// A cancelled run blanks the label, even after an exception.
					if (IsCanceled())
					{
						SetStatus("", false);
					}
				}
			}
			
			private void SetStatus(string str, bool isError)
			{
				try
				{
					if (IsCanceled())
					{
						str = "";
					}
					// Invoke errors are swallowed because the worker thread has nowhere else to
					// report them.
					if (!tab.IsDisposed)
					{
						tab.Invoke(new SetStatusDlg(tab.SetTestStatus), new object[] { str, isError });
					}
				}
				catch (Exception)
				{
				}
			}
			
			private bool IsCanceled()
			{
				return this.canceled;
			}
		}
		
		private static XResource resources = new XResource("Config: Proxy");
		
		public ConfigTabProxy()
		{
			InitializeComponent();
			
			label1.Text = resources["label1"];
			label2.Text = resources["label2"];
			label3.Text = resources["label3"];
			label4.Text = resources["label4"];
			label5.Text = resources["label5"];
			label6.Text = resources["label6"];
			label7.Text = resources["label7"];
			linkLabelTest.Text = resources["test_link"];
			linkLabelTest.LinkArea = new LinkArea(0, linkLabelTest.Text.Length);
		}
		
		public override void CfgLoad()
		{
			this.config =  AppConfig.Instance.ProxyConfig;
			
			textBoxServer.Text = this.config.ProxyServer;
			textBoxPort.Text = this.config.ProxyPort.ToString();
			textBoxUsername.Text = this.config.ProxyLogin;
			textBoxPassword.Text = this.config.ProxyPassword;
			
			comboProxyType.Items.Add(
				 new ProxyTypeWrapper(ProxyType.NONE, resources.GetString("proxy_none")));
			comboProxyType.Items.Add(
				 new ProxyTypeWrapper(ProxyType.SOCKS4, resources.GetString("proxy4")));
			comboProxyType.Items.Add(
				 new ProxyTypeWrapper(ProxyType.SOCKS5, resources.GetString("proxy5")));
			comboProxyType.Items.Add(
				 new ProxyTypeWrapper(ProxyType.HTTP, resources.GetString("http")));
			
			SetProxyType(this.config.ProxyType);
			ProxyTypeChanged();
		}
		
		public override void CfgSave()
		{
			this.CancelTestThread();
			
			ProxyType type = this.GetProxyType();
			
			// Server and port are checked only for proxy types, so NONE saves whatever the boxes
			// hold. The port must parse to 1 to 65535. For example, "0", "70000" or "abc" (parsed
			// to -1) throw a ConfigException that names textBoxPort.
			if (type == ProxyType.SOCKS4 || type == ProxyType.SOCKS5 || type == ProxyType.HTTP)
			{
				if (StringUtil.IsEmpty(textBoxServer.Text))
				{
					throw new ConfigException(resources.GetString("missing_server"), textBoxServer);
				}
				
				int port = StringUtil.ToInt(textBoxPort.Text, -1);
				if(port <= 0 || port > 65535)
				{
					throw new ConfigException(resources.GetString("missing_port"), textBoxPort);
				}
			}
			
			this.config.ProxyType = type;
			this.config.ProxyLogin = textBoxUsername.Text;
			this.config.ProxyPassword = textBoxPassword.Text;
			this.config.ProxyServer = textBoxServer.Text;
			// After validation, the default of 1080 can only apply when the type is NONE and the
			// port text does not parse.
			this.config.ProxyPort = StringUtil.ToInt(textBoxPort.Text, 1080);
			
			AppConfig.Instance.SaveProxyConfig();
		}
		
		public override void CfgSwitch()
		{
			// Leaving the tab saves it, so invalid input surfaces here as a ConfigException.
			this.CfgSave();
		}
		
		protected override void Dispose(bool disposing)
		{
			this.CancelTestThread();
			
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.textBoxServer = new System.Windows.Forms.TextBox();
			this.textBoxPort = new System.Windows.Forms.TextBox();
			this.textBoxUsername = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.comboProxyType = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.linkLabelTest = new System.Windows.Forms.LinkLabel();
			this.labelProxyStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.textBoxPassword.Location = new System.Drawing.Point(88, 208);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(168, 20);
			this.textBoxPassword.TabIndex = 5;
			this.textBoxPassword.UseSystemPasswordChar = true;
			// 
			// textBoxServer
			// 
			this.textBoxServer.Location = new System.Drawing.Point(24, 104);
			this.textBoxServer.Name = "textBoxServer";
			this.textBoxServer.Size = new System.Drawing.Size(168, 20);
			this.textBoxServer.TabIndex = 2;
			// 
			// textBoxPort
			// 
			this.textBoxPort.Location = new System.Drawing.Point(200, 104);
			this.textBoxPort.Name = "textBoxPort";
			this.textBoxPort.Size = new System.Drawing.Size(56, 20);
			this.textBoxPort.TabIndex = 3;
			// 
			// textBoxUsername
			// 
			this.textBoxUsername.Location = new System.Drawing.Point(88, 184);
			this.textBoxUsername.Name = "textBoxUsername";
			this.textBoxUsername.Size = new System.Drawing.Size(168, 20);
			this.textBoxUsername.TabIndex = 4;
			// 
			// label7
			// 
			this.label7.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label7.Location = new System.Drawing.Point(24, 152);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(504, 23);
			this.label7.TabIndex = 21;
			this.label7.Text = "Zugangsdaten (wenn für Proxyserver erforderlich)";
			// 
			// label6
			// 
			this.label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label6.Location = new System.Drawing.Point(264, 104);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(264, 23);
			this.label6.TabIndex = 20;
			this.label6.Text = "(Standardport: 1080)";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboProxyType
			// 
			this.comboProxyType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboProxyType.Location = new System.Drawing.Point(24, 48);
			this.comboProxyType.Name = "comboProxyType";
			this.comboProxyType.Size = new System.Drawing.Size(128, 21);
			this.comboProxyType.TabIndex = 1;
			this.comboProxyType.SelectedIndexChanged += new System.EventHandler(this.comboProxyType_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(24, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(336, 16);
			this.label1.TabIndex = 10;
			this.label1.Text = "Proxyserver:";
			// 
			// label5
			// 
			this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label5.Location = new System.Drawing.Point(24, 208);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 23);
			this.label5.TabIndex = 19;
			this.label5.Text = "Passwort:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label2.Location = new System.Drawing.Point(24, 88);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 16);
			this.label2.TabIndex = 12;
			this.label2.Text = "Addresse:";
			// 
			// label4
			// 
			this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label4.Location = new System.Drawing.Point(24, 184);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 23);
			this.label4.TabIndex = 18;
			this.label4.Text = "Login:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label3.Location = new System.Drawing.Point(196, 88);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 14;
			this.label3.Text = " Port:";
			// 
			// linkLabelTest
			// 
			this.linkLabelTest.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.linkLabelTest.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.linkLabelTest.LinkColor = System.Drawing.Color.DarkBlue;
			this.linkLabelTest.Location = new System.Drawing.Point(24, 256);
			this.linkLabelTest.Name = "linkLabelTest";
			this.linkLabelTest.Size = new System.Drawing.Size(144, 23);
			this.linkLabelTest.TabIndex = 6;
			this.linkLabelTest.Text = "Verbindung testen";
			this.linkLabelTest.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelTest_LinkClicked);
			// 
			// labelProxyStatus
			// 
			this.labelProxyStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelProxyStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelProxyStatus.Location = new System.Drawing.Point(140, 256);
			this.labelProxyStatus.Name = "labelProxyStatus";
			this.labelProxyStatus.Size = new System.Drawing.Size(420, 64);
			this.labelProxyStatus.TabIndex = 0;
			// 
			// ConfigTabProxy
			// 
			this.Controls.Add(this.labelProxyStatus);
			this.Controls.Add(this.linkLabelTest);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.textBoxServer);
			this.Controls.Add(this.textBoxPort);
			this.Controls.Add(this.textBoxUsername);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.comboProxyType);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.Name = "ConfigTabProxy";
			this.Load += new System.EventHandler(this.ConfigTabProxy_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Windows Form Designer generated code
		
		private ProxyType GetProxyType()
		{
			// A selection is required: with none, SelectedItem is null and this throws
			// NullReferenceException.
			return ((ProxyTypeWrapper)comboProxyType.SelectedItem).ProxyType;
		}
		
		private void SetProxyType(ProxyType type)
		{
			this.CancelTestThread();
			
			// If no item matches, the current selection stays as it is.
			foreach (ProxyTypeWrapper pair in comboProxyType.Items)
			{
				if (pair.ProxyType == type)
				{
					comboProxyType.SelectedItem = pair;
				}
			}
		}
		
		/// <summary>
		/// NONE disables all four boxes. SOCKS4 enables server, port and login but not password.
		/// SOCKS5 and HTTP enable all four.
		/// </summary>
		private void ProxyTypeChanged()
		{
			ProxyType type = this.GetProxyType();
			
			if (type == ProxyType.NONE)
			{
				textBoxServer.Enabled = false;
				textBoxPort.Enabled = false;
				textBoxUsername.Enabled = false;
				textBoxPassword.Enabled = false;
			}
			if (type == ProxyType.SOCKS4)
			{
				textBoxServer.Enabled = true;
				textBoxPort.Enabled = true;
				textBoxUsername.Enabled = true;
				textBoxPassword.Enabled = false;
			}
			if (type == ProxyType.SOCKS5)
			{
				textBoxServer.Enabled = true;
				textBoxPort.Enabled = true;
				textBoxUsername.Enabled = true;
				textBoxPassword.Enabled = true;
			}
			if (type == ProxyType.HTTP)
			{
				textBoxServer.Enabled = true;
				textBoxPort.Enabled = true;
				textBoxUsername.Enabled = true;
				textBoxPassword.Enabled = true;
			}
		}
		private void comboProxyType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.ProxyTypeChanged();
		}
		
		private void linkLabelTest_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs ea)
		{
			try
			{
				// The test runs against saved settings; a validation error is shown in a message
				// box and no test starts.
				CfgSave();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Proxyserver");
				return;
			}
			
			CancelTestThread();
			testThread = new TestThread(this);
		}
		
		TestThread testThread = null;
		
		private void CancelTestThread()
		{
			if (testThread != null)
			{
				// The label is cleared here because the cancelled thread only blanks it when its
				// own Run finishes.
				SetTestStatus("", false);
				testThread.Cancel();
				testThread = null;
			}
		}
		
		/// <summary>
		/// Runs on the UI thread, reached from TestThread through Invoke; Refresh repaints at once.
		/// </summary>
		private void SetTestStatus(string status, bool isError)
		{
			labelProxyStatus.ForeColor = isError ? Color.DarkRed : SystemColors.ControlText;
			labelProxyStatus.Text = status;
			labelProxyStatus.Refresh();
		}

		private TextBox textBoxPassword;
		private TextBox textBoxServer;
		private TextBox textBoxPort;
		private TextBox textBoxUsername;
		private Label label7;
		private Label label6;
		private ComboBox comboProxyType;
		private Label label1;
		private Label label5;
		private Label label2;
		private Label label4;
		private Label label3;
		private LinkLabel linkLabelTest;
		private Label labelProxyStatus;
		private IContainer components;

		private void ConfigTabProxy_Load(object sender, System.EventArgs e) 
		{
			using (Graphics g = CreateGraphics())
			{
				WinUtil.FixLayout(g, label4);
				WinUtil.FixLayout(g, label5);
				
				// Both boxes start 4 pixels right of the wider label and never move left of their
				// current position. For example, Left 88 with label4.Right 90 and label5.Right 70
				// gives max(88, 94, 74) = 94.
				textBoxUsername.Left = textBoxPassword.Left = 
					Math.Max(Math.Max(textBoxUsername.Left, label4.Right + 4), label5.Right + 4);
			}
		}
	}
}
