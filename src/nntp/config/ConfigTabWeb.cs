/*
 * Settings tab for the built-in web server: enable flag, port, network access and theme. CfgLoad
 * fills the controls from AppConfig and WebConfig. CfgSave writes them back and fires the
 * webserver-settings-changed event. The link label is rebuilt from the current port and network
 * choice whenever either changes. Clicking the link saves first and then opens that URL.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp.bookmark;
using NntpApp.util;
using NntpApp.web;

namespace NntpApp.nntp.config {

    public partial class ConfigTabWeb : ConfigTab {
        private static readonly XResource resources = new XResource("Config: Web");

        public ConfigTabWeb() {
            InitializeComponent();
            Localize();
            // The theme label is localized here rather than in Localize.
            labelTheme.Text = resources["theme"];
        }

        private void Localize() {
            checkBoxWebServer.Text = resources["enableServer"];
            labelPort.Text = resources["port"];
            checkBoxNetwork.Text = resources["networkAccess"];
        }

        private void checkBoxNetwork_CheckedChanged(object sender, EventArgs e) {
            CheckEnabled();
            UpdateLink();
        }

        private void checkBoxWebServer_CheckedChanged(object sender, EventArgs e) {
            CheckEnabled();
        }

        private void ConfigTabWeb_Load(object sender, EventArgs e) {
            using (Graphics g = this.CreateGraphics()) {
                WinUtil.FixLayout(g, labelPort, 4, textBoxPort);
                WinUtil.FixLayout(g, labelTheme, 4, comboBoxTheme);
            }
        }

        private void CheckEnabled() {
            // The port box and the link follow only the server checkbox; the network checkbox
            // stays enabled in all cases.
            textBoxPort.Enabled = checkBoxWebServer.Checked;
            linkLabelOpen.Enabled = checkBoxWebServer.Checked;
        }

        public override void CfgLoad() {
            checkBoxWebServer.Checked = AppConfig.Instance.GetWebserverEnabled();
            textBoxPort.Text = AppConfig.Instance.GetWebserverPort().ToString();
            checkBoxNetwork.Checked = AppConfig.Instance.GetWebserverNetwork();
            CheckEnabled();
            UpdateLink();
            // Themes are added after the other fields, and the selection is set to the theme
            // WebConfig currently holds.
            InitThemes();
        }

        public override void CfgSave() {
            AppConfig.Instance.SetWebserverEnabled(checkBoxWebServer.Checked);
            AppConfig.Instance.SetWebserverPort(GetPort());
            AppConfig.Instance.SetWebserverNetwork(checkBoxNetwork.Checked);
            WebConfig.SetTheme((WebTheme) comboBoxTheme.SelectedItem);
            AppEvents.FireWebserverSettingsChanged();
        }

        private void InitThemes() {
            foreach (WebTheme theme in WebTheme.AllThemes) {
                comboBoxTheme.Items.Add(theme);
            }
            comboBoxTheme.SelectedItem = WebConfig.GetTheme();
        }

        private int GetPort() {
            int port = -1;
            // If parsing fails, TryParse leaves port at 0. A value of 0, a negative number or one
            // above 65535 falls back to the saved port, so "70000" or "abc" yields the configured
            // value.
            int.TryParse(textBoxPort.Text, out port);
            if (port <= 0 || port > 65535) {
                port = AppConfig.Instance.GetWebserverPort();
            }
            return port;
        }

        private string GetLink() {
            int port = GetPort();
            string ip = null;
            if (checkBoxNetwork.Checked) {
                ip = NetworkUtil.GetIPAddress();
            }
            // Localhost is used when network access is off or NetworkUtil returns no address.
            if (ip == null) {
                ip = "localhost";
            }
            return "http://" + ip + (port == 80 ? "" : ":" + port) + "/";
        }

        private void textBoxPort_TextChanged(object sender, EventArgs e) {
            UpdateLink();
        }

        private void UpdateLink() {
            string link = GetLink();
            linkLabelOpen.Text = link;
            // The link area is reset to the full text each time, because the text length changes
            // with the port and host.
            linkLabelOpen.LinkArea = new LinkArea(0, link.Length);
        }

        private void linkLabelOpen_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Settings are saved and the change event is fired before the URL opens, with a 500 ms
            // pause in between. The opened address therefore matches what was just stored.
            CfgSave();
            System.Threading.Thread.Sleep(500);
            WinUtil.OpenURL(GetLink());
        }
    }

}
