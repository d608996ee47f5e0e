/*
 * Settings tab for miscellaneous application options, mapping its controls to AppConfig. CfgLoad
 * fills the controls and records two snapshots, the beta-notification flag and whether flatrate is
 * enabled. CfgSave writes the controls back and saves once, and CfgFinished compares the stored
 * beta flag with the snapshot. CfgLoad must therefore run before the other two. Unchecking the
 * erotic filter can require a password dialog, whose result is remembered for the lifetime of the
 * tab.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.nntp.config
{
	public class ConfigTabApplication : ConfigTab
	{
        private static XResource resources = new XResource("Config: Misc");

        /// <summary>
        /// Read in CfgLoad; when false, CfgSave leaves the flatrate-optional setting untouched.
        /// </summary>
        private bool flatrateEnabled;
        /// <summary>
        /// Beta-notification value at load time, compared in CfgFinished to detect an off-to-on
        /// switch.
        /// </summary>
        private bool oldNotifyBeta;
        /// <summary>
        /// Set after a successful password dialog so that the filter can be unchecked again without
        /// another prompt.
        /// </summary>
        private bool fskPasswordEntered;

        private System.Windows.Forms.CheckBox checkBoxFilterErotic;
        private System.Windows.Forms.CheckBox checkBoxMinimizeTray;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxThumbnailsPage;
        private System.Windows.Forms.CheckBox checkBoxRecycleBin;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxSlideshowWait;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkBoxBeta;
        private System.Windows.Forms.CheckBox checkBoxDLWizardUnrar;
        private System.Windows.Forms.CheckBox checkBoxSplashscreen;
        private System.Windows.Forms.CheckBox checkBoxConfirmClose;
        private System.Windows.Forms.CheckBox checkBoxFlatrateOptional;
        private System.Windows.Forms.CheckBox checkBoxShowVisitedFilegroups;
        private System.Windows.Forms.CheckBox checkBoxThumbnailSizeInfo;

		private System.ComponentModel.Container components = null;

        public ConfigTabApplication()
        {
            InitializeComponent();

            WinUtil.Translate(resources, label1, checkBoxRecycleBin, label2, label3, checkBoxFilterErotic, checkBoxMinimizeTray, checkBoxBeta, checkBoxDLWizardUnrar, checkBoxSplashscreen, checkBoxConfirmClose, checkBoxFlatrateOptional, checkBoxShowVisitedFilegroups, checkBoxThumbnailSizeInfo);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung - 
		/// der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.checkBoxFilterErotic = new System.Windows.Forms.CheckBox();
            this.checkBoxMinimizeTray = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxThumbnailsPage = new System.Windows.Forms.TextBox();
            this.checkBoxRecycleBin = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxSlideshowWait = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxBeta = new System.Windows.Forms.CheckBox();
            this.checkBoxDLWizardUnrar = new System.Windows.Forms.CheckBox();
            this.checkBoxSplashscreen = new System.Windows.Forms.CheckBox();
            this.checkBoxConfirmClose = new System.Windows.Forms.CheckBox();
            this.checkBoxFlatrateOptional = new System.Windows.Forms.CheckBox();
            this.checkBoxShowVisitedFilegroups = new System.Windows.Forms.CheckBox();
            this.checkBoxThumbnailSizeInfo = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // checkBoxFilterErotic
            // 
            this.checkBoxFilterErotic.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxFilterErotic.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxFilterErotic.Location = new System.Drawing.Point(24, 108);
            this.checkBoxFilterErotic.Name = "checkBoxFilterErotic";
            this.checkBoxFilterErotic.Size = new System.Drawing.Size(548, 24);
            this.checkBoxFilterErotic.TabIndex = 4;
            this.checkBoxFilterErotic.Text = "Suchergebnisse aus Newsgroups ausblenden, die der Kategorie Erotik angehören";
            this.checkBoxFilterErotic.CheckedChanged += new System.EventHandler(this.checkBoxFilterErotic_CheckedChanged);
            // 
            // checkBoxMinimizeTray
            // 
            this.checkBoxMinimizeTray.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxMinimizeTray.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxMinimizeTray.Location = new System.Drawing.Point(24, 138);
            this.checkBoxMinimizeTray.Name = "checkBoxMinimizeTray";
            this.checkBoxMinimizeTray.Size = new System.Drawing.Size(572, 24);
            this.checkBoxMinimizeTray.TabIndex = 5;
            this.checkBoxMinimizeTray.Text = "Anwendung in den Systemtray minimieren";
            // 
            // label1
            // 
            this.label1.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(24, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(152, 23);
            this.label1.TabIndex = 36;
            this.label1.Text = "Anzahl Thumbnails pro Seite:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxThumbnailsPage
            // 
            this.textBoxThumbnailsPage.Location = new System.Drawing.Point(176, 24);
            this.textBoxThumbnailsPage.Name = "textBoxThumbnailsPage";
            this.textBoxThumbnailsPage.Size = new System.Drawing.Size(48, 20);
            this.textBoxThumbnailsPage.TabIndex = 1;
            // 
            // checkBoxRecycleBin
            // 
            this.checkBoxRecycleBin.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxRecycleBin.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxRecycleBin.Location = new System.Drawing.Point(24, 52);
            this.checkBoxRecycleBin.Name = "checkBoxRecycleBin";
            this.checkBoxRecycleBin.Size = new System.Drawing.Size(548, 24);
            this.checkBoxRecycleBin.TabIndex = 2;
            this.checkBoxRecycleBin.Text = "Papierkorb zum Löschen von Dateien verwenden";
            // 
            // label2
            // 
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(24, 80);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(168, 23);
            this.label2.TabIndex = 39;
            this.label2.Text = "Wartezeit für Diashow Funktion:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxSlideshowWait
            // 
            this.textBoxSlideshowWait.Location = new System.Drawing.Point(192, 80);
            this.textBoxSlideshowWait.Name = "textBoxSlideshowWait";
            this.textBoxSlideshowWait.Size = new System.Drawing.Size(40, 20);
            this.textBoxSlideshowWait.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(240, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 23);
            this.label3.TabIndex = 41;
            this.label3.Text = "ms";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBoxBeta
            // 
            this.checkBoxBeta.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxBeta.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxBeta.Location = new System.Drawing.Point(24, 166);
            this.checkBoxBeta.Name = "checkBoxBeta";
            this.checkBoxBeta.Size = new System.Drawing.Size(580, 24);
            this.checkBoxBeta.TabIndex = 6;
            this.checkBoxBeta.Text = "Update Benachrichtigung bei neuen Beta Versionen";
            // 
            // checkBoxDLWizardUnrar
            // 
            this.checkBoxDLWizardUnrar.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxDLWizardUnrar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxDLWizardUnrar.Location = new System.Drawing.Point(24, 194);
            this.checkBoxDLWizardUnrar.Name = "checkBoxDLWizardUnrar";
            this.checkBoxDLWizardUnrar.Size = new System.Drawing.Size(568, 24);
            this.checkBoxDLWizardUnrar.TabIndex = 7;
            this.checkBoxDLWizardUnrar.Text = "Download Wizard: RAR Dateien automatisch entpacken";
            // 
            // checkBoxSplashscreen
            // 
            this.checkBoxSplashscreen.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxSplashscreen.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxSplashscreen.Location = new System.Drawing.Point(24, 222);
            this.checkBoxSplashscreen.Name = "checkBoxSplashscreen";
            this.checkBoxSplashscreen.Size = new System.Drawing.Size(580, 24);
            this.checkBoxSplashscreen.TabIndex = 8;
            this.checkBoxSplashscreen.Text = "Splashscreen beim Starten anzeigen";
            // 
            // checkBoxConfirmClose
            // 
            this.checkBoxConfirmClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxConfirmClose.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxConfirmClose.Location = new System.Drawing.Point(24, 250);
            this.checkBoxConfirmClose.Name = "checkBoxConfirmClose";
            this.checkBoxConfirmClose.Size = new System.Drawing.Size(576, 24);
            this.checkBoxConfirmClose.TabIndex = 9;
            this.checkBoxConfirmClose.Text = "Nachfrage beim Beenden der Anwendung";
            // 
            // checkBoxFlatrateOptional
            // 
            this.checkBoxFlatrateOptional.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxFlatrateOptional.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxFlatrateOptional.Location = new System.Drawing.Point(24, 278);
            this.checkBoxFlatrateOptional.Name = "checkBoxFlatrateOptional";
            this.checkBoxFlatrateOptional.Size = new System.Drawing.Size(584, 24);
            this.checkBoxFlatrateOptional.TabIndex = 10;
            this.checkBoxFlatrateOptional.Text = "Falls Download über Flatrate nicht möglich ist, auch normale Server verwenden";
            // 
            // checkBoxShowVisitedFilegroups
            // 
            this.checkBoxShowVisitedFilegroups.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxShowVisitedFilegroups.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxShowVisitedFilegroups.Location = new System.Drawing.Point(24, 306);
            this.checkBoxShowVisitedFilegroups.Name = "checkBoxShowVisitedFilegroups";
            this.checkBoxShowVisitedFilegroups.Size = new System.Drawing.Size(584, 24);
            this.checkBoxShowVisitedFilegroups.TabIndex = 11;
            this.checkBoxShowVisitedFilegroups.Text = "Bereits geöffnete Dateigruppen farblich hervorheben";
            // 
            // checkBoxThumbnailSizeInfo
            // 
            this.checkBoxThumbnailSizeInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxThumbnailSizeInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxThumbnailSizeInfo.Location = new System.Drawing.Point(24, 334);
            this.checkBoxThumbnailSizeInfo.Name = "checkBoxThumbnailSizeInfo";
            this.checkBoxThumbnailSizeInfo.Size = new System.Drawing.Size(584, 24);
            this.checkBoxThumbnailSizeInfo.TabIndex = 42;
            this.checkBoxThumbnailSizeInfo.Text = "Show image size information in thumbnail view";
            // 
            // ConfigTabApplication
            // 
            this.Controls.Add(this.checkBoxThumbnailSizeInfo);
            this.Controls.Add(this.checkBoxShowVisitedFilegroups);
            this.Controls.Add(this.checkBoxFlatrateOptional);
            this.Controls.Add(this.checkBoxConfirmClose);
            this.Controls.Add(this.checkBoxSplashscreen);
            this.Controls.Add(this.checkBoxDLWizardUnrar);
            this.Controls.Add(this.checkBoxBeta);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxSlideshowWait);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBoxRecycleBin);
            this.Controls.Add(this.textBoxThumbnailsPage);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBoxMinimizeTray);
            this.Controls.Add(this.checkBoxFilterErotic);
            this.Name = "ConfigTabApplication";
            this.Size = new System.Drawing.Size(632, 400);
            this.Load += new System.EventHandler(this.ConfigTabApplication_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

        public override void CfgLoad()
        {
            checkBoxFilterErotic.Checked = AppConfig.Instance.GetFilterErotic();
            checkBoxMinimizeTray.Checked = AppConfig.Instance.GetMinimizeTray();
            textBoxThumbnailsPage.Text = AppConfig.Instance.GetThumbnailsPerPage().ToString();
            checkBoxRecycleBin.Checked = AppConfig.Instance.GetUseRecycleBin();
            textBoxSlideshowWait.Text = AppConfig.Instance.GetSlideshowWaitTime().ToString();
            // The same value goes to the checkbox and to the snapshot.
            oldNotifyBeta = checkBoxBeta.Checked = AppConfig.Instance.GetInstallBetaVersions();
            checkBoxDLWizardUnrar.Checked = AppConfig.Instance.GetAutoDLUnrar();
            checkBoxSplashscreen.Checked = ZalraDorConfig.GetShowSplashscreen();
            checkBoxConfirmClose.Checked = AppConfig.Instance.GetConfirmExit();
            flatrateEnabled = AppConfig.Instance.GetFlatrateEnabled();
            checkBoxFlatrateOptional.Checked = AppConfig.Instance.GetFlatrateOptional();
            checkBoxShowVisitedFilegroups.Checked = AppConfig.Instance.GetShowVisitedFilegroups();
            // Without RAR support the checkbox is forced off and disabled. CfgSave then skips the
            // setting, so the stored value survives.
            if (!PlatformSpecific.Instance.IsRarSupport)
            {
                checkBoxDLWizardUnrar.Enabled = false;
                checkBoxDLWizardUnrar.Checked = false;
            }
            checkBoxThumbnailSizeInfo.Checked = AppConfig.Instance.GetShowThumbnailSizeInfo();
        }

        public override void CfgSave()
        {
            AppConfig.Instance.SetFilterErotic(checkBoxFilterErotic.Checked);
            AppConfig.Instance.SetMinimizeTray(checkBoxMinimizeTray.Checked);
            // Text that cannot be parsed gives the fallback -1, and the stored value is kept. Only
            // -1 is skipped; any other number, including 0, is stored as it is.
            int thumbnailsPerPage = StringUtil.ToInt(textBoxThumbnailsPage.Text, -1);
            if (thumbnailsPerPage != -1)
            {
                AppConfig.Instance.SetThumbnailsPerPage(thumbnailsPerPage);
            }
            AppConfig.Instance.SetUseRecycleBin(checkBoxRecycleBin.Checked);
            int slideshowWait = StringUtil.ToInt(textBoxSlideshowWait.Text, -1);
            // Clamped to the range 0 to 30000. For example, "abc" becomes -1 and then 0, "45000"
            // becomes 30000, and "2500" stays 2500.
            slideshowWait = Math.Min(Math.Max(slideshowWait, 0), 30000);
            AppConfig.Instance.SetSlideshowWaitTime(slideshowWait);
            AppConfig.Instance.SetInstallBetaVersions(checkBoxBeta.Checked);
            if (PlatformSpecific.Instance.IsRarSupport)
            {
                AppConfig.Instance.SetAutoDLUnrar(checkBoxDLWizardUnrar.Checked);
            }
            ZalraDorConfig.SetShowSplashscreen(checkBoxSplashscreen.Checked);
            AppConfig.Instance.SetConfirmExit(checkBoxConfirmClose.Checked);
            if (flatrateEnabled)
            {
                AppConfig.Instance.SetFlatrateOptional(checkBoxFlatrateOptional.Checked);
            }
            // The old value must be read before the set below. Switching from on to off clears
            // every file group's seen flag.
            bool oldShowVisited = AppConfig.Instance.GetShowVisitedFilegroups();
            bool newShowVisited = checkBoxShowVisitedFilegroups.Checked;
            AppConfig.Instance.SetShowVisitedFilegroups(newShowVisited);
            if (oldShowVisited && !newShowVisited)
            {
                ArticleStatus.Instance.ClearFilegroupSeenFlag();
            }
            AppConfig.Instance.SetShowThumbnailSizeInfo(checkBoxThumbnailSizeInfo.Checked);
            // All changes above are persisted by this single save.
            AppConfig.Instance.Save();
        }

        /// <summary>
        /// Runs after saving, so the value read here is the new one. An update check starts only if
        /// beta notification went from off to on.
        /// </summary>
        public override void CfgFinished()
        {
            bool notifyBeta = AppConfig.Instance.GetInstallBetaVersions();
            if (notifyBeta && !oldNotifyBeta)
            {
                AppCommands.Instance.RunUpdateCheck();
            }
        }

        /// <summary>
        /// Aligns each label, text box and unit label row using measured text widths.
        /// </summary>
        private void ConfigTabApplication_Load(object sender, EventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                WinUtil.FixLayout(g, label1, textBoxThumbnailsPage);
                WinUtil.FixLayout(g, label2, textBoxSlideshowWait, label3);
            }
        }

        /// <summary>
        /// Also fires when CfgLoad sets Checked, but then the new value equals the stored one and
        /// no dialog appears. Reverting to checked fires this handler again, with newFilter true,
        /// so it does not loop.
        /// </summary>
        private void checkBoxFilterErotic_CheckedChanged(object sender, EventArgs e)
        {
            bool oldFilter = AppConfig.Instance.GetFilterErotic();
            bool newFilter = checkBoxFilterErotic.Checked;
            // Prompts only when the filter is currently saved as on, is being turned off, has no
            // password yet this session, and an account exists.
            if (oldFilter && !newFilter && !fskPasswordEntered && AppConfig.Instance.IsAccountConfigured())
            {
                using (server.FSKPasswordForm form = new server.FSKPasswordForm())
                {
                    form.ShowDialog(this);
                    if (form.DialogResult == DialogResult.OK)
                    {
                        fskPasswordEntered = true;
                    }
                    else
                    {
                        checkBoxFilterErotic.Checked = true;
                    }
                }
            }
        }
	}
}
