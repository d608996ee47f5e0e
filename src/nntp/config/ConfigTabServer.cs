/*
 * A settings tab for the account login, the password and the interface language. CfgLoad must run
 * first: it fills the fields and the language list and records the old values that later steps
 * compare against. CfgValidate checks the input shape. CfgSave writes changed credentials and
 * checks them with the server over RPC. On a bad status it restores the old values and throws,
 * which also skips the language save. On success it fires AccountChanged and then stores a changed
 * language.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.util;
using NntpApp.nntp.server;

namespace NntpApp.nntp.config {
	public class ConfigTabServer : ConfigTab {
		private static XResource resources = new XResource("Config: Server");
        /// <summary>
        /// Set by SetConfigTarget and read only in CfgSelected.
        /// </summary>
        ConfigTarget target;
        string oldLogin;
        string oldPassword;
        /// <summary>
        /// The language that matched the stored setting at load time, or null; used to decide
        /// whether to show the restart notice.
        /// </summary>
        Language oldLanguage;

		private TextBox textBoxPassword;
		private TextBox textBoxUsername;
		private Label labelPassword;
		private Label labelUsername;
        private Label labelAccount;
        private Label labelLanguage;
        private ComboBox comboBoxLanguage;
        private Label labelLanguageInfo;

		private Container components = null;

        public ConfigTabServer() {
			InitializeComponent();
            this.labelAccount.Text = resources.TranslateAppName(resources["account"], false);
			this.labelUsername.Text = resources["username"];
			this.labelPassword.Text = resources["password"];
            WinUtil.Translate(resources, new Control[] { this.labelLanguage, this.labelLanguageInfo });
		}

        void InitLanguage() {
            Language[] languages = new Language[] {
                 new Language("en-US", resources["en_n"])
                ,new Language("de-DE", resources["de_n"])
                ,new Language("fr-FR", resources["fr_n"])
                ,new Language("es-ES", resources["es_n"])
                ,new Language("it-IT", resources["it_n"])
                ,new Language("nl-NL", resources["nl_n"])
                ,new Language("ro-RO", resources["ro_n"])
                ,new Language("pt-PT", resources["pt_n"])
                ,new Language("tr-TR", resources["tr_n"])
                ,new Language("zh-ZH", resources["zh_n"])
            };

            oldLanguage = null;
            foreach (Language l in languages)
                this.comboBoxLanguage.Items.Add(l);
            // The first entry whose code begins the stored setting, ignoring case, is selected.
            // For example, "de-de" selects the "de-DE" entry. With no match, nothing is selected
            // and oldLanguage stays null.
            string lang = Settings.Language.ToLower();
            foreach (Language l in languages) {
                if (lang.StartsWith(l.Code.ToLower())) {
                    this.comboBoxLanguage.SelectedItem = l;
                    oldLanguage = l;
                    break;
                }
            }
        }

        /// <summary>
        /// Only fills the fields; nothing is stored until CfgSave runs.
        /// </summary>
        public void ConfigAccount(string user, string password) {            
            textBoxUsername.Text = user;
            textBoxPassword.Text = password;
        }

		public override void CfgLoad() {
            oldLogin = AppConfig.Instance.GetLogin();
            if (oldLogin == null)
                oldLogin = "";
            // The password field is loaded from PlatformSpecific.Instance.GetUser, and CfgSave
            // writes it back through SetUser. Null values become "" so the comparison in CfgSave
            // works.
            oldPassword = PlatformSpecific.Instance.GetUser();
            if (oldPassword == null)
                oldPassword = "";
            textBoxUsername.Text = oldLogin;
			textBoxPassword.Text = oldPassword;
            InitLanguage();
        }
		
		public override void CfgValidate() {
            // accountname/password from config
            string username = textBoxUsername.Text.Trim();
			string password = textBoxPassword.Text.Trim();
            // Leaving both fields empty passes. If either is filled, the username must be present
            // and start with "avi" ignoring case, and the password must be present; for example,
            // "user1" fails with invalid_login.
            if (StringUtil.IsNotEmpty(username) || StringUtil.IsNotEmpty(password)) {
                if (StringUtil.IsEmpty(username))
                    throw new ConfigException(resources["login_missing"], textBoxUsername);
                if (!username.ToLower().StartsWith("avi"))
                    throw new ConfigException(resources["invalid_login"], textBoxUsername);
                if (StringUtil.IsEmpty(password))
                    throw new ConfigException(resources["pwd_missing"], textBoxPassword);
            }
		}
		
		public override void CfgSave() {
            // account changed ?
            string username = textBoxUsername.Text.Trim();
			string password = textBoxPassword.Text.Trim();
            // The new values are stored before the server check, so the RPC client can use them;
            // the catch below puts the old values back.
            if (oldLogin != username || oldPassword != password) {
                AppConfig.Instance.SetLogin(username);
                PlatformSpecific.Instance.SetUser(password);
                // check if changed
                AccountStatusEnum status;
                long expiretime = 0;
                // Only a complete pair is checked with the server; clearing both fields gives
                // NoAccount, which passes the checks below.
                if (StringUtil.IsNotEmpty(username) && StringUtil.IsNotEmpty(password)) {
                    WinUtil.SetBusy(this, true);
                    try {
                        using (RpcClient client = new RpcClient()) {
                            bool flatrated;
                            status = client.GetAccountStatus(out expiretime, out flatrated);
                        }
                    } catch (Exception exception) {
                        // An exception during the call is treated as no connection, which later
                        // throws, so a failed check never keeps the new credentials.
                        status = AccountStatusEnum.NoConnection;
                        AppLog.Log(exception);
                    } finally {
                        WinUtil.SetBusy(this, false);
                    }
                } else {
                    status = AccountStatusEnum.NoAccount;
                }
                try {
                    if (status == AccountStatusEnum.Invalid || status == AccountStatusEnum.Unknown || status == AccountStatusEnum.NonPremium) {
                        textBoxUsername.Focus();
                        AppCommands.Instance.ShowAccountInvalidInfo();
                        throw new ConfigException();
                    }
                    if (status == AccountStatusEnum.NoConnection)
                        throw new ConfigException(resources.GetString("no_connect1") + "\n" + resources.GetString("no_connect2"));
                } catch {
                    AppConfig.Instance.SetLogin(oldLogin);
                    PlatformSpecific.Instance.SetUser(oldPassword);
                    AppConfig.Instance.Save();
                    throw;
                }
                AppEvents.FireAccountChanged();
            }
            // save
            AppConfig.Instance.Save();
            SaveLanguage();
		}

        void SaveLanguage() {
            Language lang = (Language)this.comboBoxLanguage.SelectedItem;
            // The compare is case-sensitive, so a stored "de-de" with "de-DE" selected still
            // counts as a change and gets saved.
            if (lang != null && lang.Code != Settings.Language) {
                AppConfig.Instance.SetLanguage(lang.Code);
                AppConfig.Instance.Save();
            }
        }

        /// <summary>Lets the user jump directly to certain elements on the form.</summary>
        public void SetConfigTarget(ConfigTarget target) {
            this.target = target;
        }

        /// <summary>Called when this tab is shown to the user.</summary>
        public override void CfgSelected() {
			// Focus goes to the first empty field.
			if (StringUtil.IsEmpty(textBoxUsername.Text))
				textBoxUsername.Focus();
			else if (StringUtil.IsEmpty(textBoxPassword.Text))
				textBoxPassword.Focus();

            // The AccountAndProxy target overrides the focus chosen above: both texts are selected
            // and the username gets focus.
            if (this.target == ConfigTarget.AccountAndProxy) {
                textBoxUsername.SelectAll();
                textBoxPassword.SelectAll();
                textBoxUsername.Focus();
            }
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
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelUsername = new System.Windows.Forms.Label();
            this.labelAccount = new System.Windows.Forms.Label();
            this.labelLanguage = new System.Windows.Forms.Label();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.labelLanguageInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.textBoxPassword.Location = new System.Drawing.Point(124, 132);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(160, 20);
            this.textBoxPassword.TabIndex = 3;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Location = new System.Drawing.Point(124, 100);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(160, 20);
            this.textBoxUsername.TabIndex = 2;
            // 
            // labelPassword
            // 
            this.labelPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelPassword.Location = new System.Drawing.Point(36, 132);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(108, 23);
            this.labelPassword.TabIndex = 11;
            this.labelPassword.Text = "Passwort:";
            this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelUsername
            // 
            this.labelUsername.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelUsername.Location = new System.Drawing.Point(32, 100);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(112, 23);
            this.labelUsername.TabIndex = 10;
            this.labelUsername.Text = "Benutzername:";
            this.labelUsername.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelAccount
            // 
            this.labelAccount.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelAccount.Location = new System.Drawing.Point(24, 72);
            this.labelAccount.Name = "labelAccount";
            this.labelAccount.Size = new System.Drawing.Size(400, 23);
            this.labelAccount.TabIndex = 24;
            this.labelAccount.Text = "ZalraDor Zugangsdaten:";
            // 
            // labelLanguage
            // 
            this.labelLanguage.Location = new System.Drawing.Point(24, 28);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.Size = new System.Drawing.Size(64, 23);
            this.labelLanguage.TabIndex = 25;
            this.labelLanguage.Text = "Language:";
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLanguage.Location = new System.Drawing.Point(96, 24);
            this.comboBoxLanguage.MaxDropDownItems = 10;
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.Size = new System.Drawing.Size(100, 21);
            this.comboBoxLanguage.TabIndex = 1;
            this.comboBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.comboBoxLanguage_SelectedIndexChanged);
            // 
            // labelLanguageInfo
            // 
            this.labelLanguageInfo.Location = new System.Drawing.Point(216, 28);
            this.labelLanguageInfo.Name = "labelLanguageInfo";
            this.labelLanguageInfo.Size = new System.Drawing.Size(236, 23);
            this.labelLanguageInfo.TabIndex = 27;
            this.labelLanguageInfo.Text = "(Requires restart)";
            this.labelLanguageInfo.Visible = false;
            // 
            // ConfigTabServer
            // 
            this.Controls.Add(this.labelLanguageInfo);
            this.Controls.Add(this.comboBoxLanguage);
            this.Controls.Add(this.labelLanguage);
            this.Controls.Add(this.labelAccount);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.textBoxUsername);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelUsername);
            this.Name = "ConfigTabServer";
            this.Size = new System.Drawing.Size(584, 328);
            this.Load += new System.EventHandler(this.ConfigTabServer_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// After the label widths are adjusted, both text boxes start 4 pixels to the right of
        /// whichever label ends further right.
        /// </summary>
        void ConfigTabServer_Load(object sender, EventArgs e) {
            using (Graphics g = this.CreateGraphics()) {
                WinUtil.FixLayout(g, new object[] { labelLanguage, 4, comboBoxLanguage, 8, labelLanguageInfo});
                WinUtil.FixLayout(g, new object[] { labelUsername });
                WinUtil.FixLayout(g, new object[] { labelPassword });
                textBoxUsername.Left = textBoxPassword.Left = Math.Max(labelUsername.Right, labelPassword.Right)+4;
            }
        }

        private void comboBoxLanguage_SelectedIndexChanged(object sender, EventArgs e) {
            // The restart notice appears only when a starting language was matched and the user
            // picks a different entry.
            this.labelLanguageInfo.Visible = (this.oldLanguage != null) && (this.comboBoxLanguage.SelectedItem != this.oldLanguage);
        }

        class Language {
            public string Code;
            public string Text;
            public Language(string code, string text) {
                this.Code = code;
                this.Text = text;
            }
            /// <summary>
            /// The combo box shows this text, so the list shows each language's translated name
            /// rather than its code.
            /// </summary>
            public override string ToString() {
                return this.Text;
            }
        }

	}
}
