/*
 * Dialog for choosing, per newsgroup category, an optional separate download folder and two
 * subfolder flags. The caller passes a map from category code to GroupTypeConfig, and the form
 * edits those objects in place. Selecting exactly one category loads its entry into the controls,
 * creating an empty entry if the map holds null. Every later checkbox or path change is written
 * back through UpdateConfig, so the map changes as the user edits, before OK or Cancel. Categories
 * with a non-empty folder are listed in dark blue.
 */
using NntpApp.controls;
using NntpApp.nntp.server;
using NntpApp.util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NntpApp.nntp.config
{
    public class AdditionalFolderConfigForm : Form
    {
        private static readonly XResource resources = new XResource("Config: Advanced Folder Config");

        /// <summary>
        /// Owned by the caller; entries are replaced or modified directly by this form.
        /// </summary>
        private Map<string, GroupTypeConfig> codeToConfig;
        private TableServerCategory tableTypeConfig;
        /// <summary>
        /// The entry that control changes are written to; null while nothing is selected or while a
        /// selection is being loaded.
        /// </summary>
        private GroupTypeConfig currentConfig;

        private Button buttonOK;
        private Button buttonCancel;
        private Label label1;
        private CheckBox checkBoxSubNewsgroups;
        private CheckBox checkBoxSubFilegroup;
        private LinkLabel linkLabelBrowse;
        private TextBox textBoxPath;
        private CheckBox checkBoxFolder;
        private FolderBrowserDialog folderBrowserDialog;
        private Container components = null;

        public AdditionalFolderConfigForm(Map<string, GroupTypeConfig> codeToConfig)
        {
            this.codeToConfig = codeToConfig;
            InitializeComponent();

            // The table has a single unsortable column whose text and colour come from
            // colCategoryName.
            Table<ServerCategory>.Column colCategory = tableTypeConfig.AddColumn("name", "Category", 100);
            colCategory.AddTextStyle(colCategoryName);
            colCategory.CanSort = false;

            tableTypeConfig.Localize(resources);

            this.Text = resources.Title;
            WinUtil.Translate(resources,
                              label1, checkBoxFolder, linkLabelBrowse, checkBoxSubNewsgroups, checkBoxSubFilegroup);
            buttonOK.Text = resources.OK;
            buttonCancel.Text = resources.Cancel;

            this.Icon = WinUtil.MainWindow.GetIcon();
            WinUtil.InitColors(this);
        }

        /// <summary>
        /// Shows the category title, coloured dark blue when its map entry has a non-empty Folder,
        /// so configured categories stand out.
        /// </summary>
        private XTextStyle colCategoryName(ServerCategory category)
        {
            XTextStyle style = new XTextStyle(category.Title);
            if (codeToConfig.ContainsKey(category.Code)
                && StringUtil.IsNotEmpty(codeToConfig[category.Code].Folder))
            {
                style.Color = XColor.DarkBlue;
            }
            return style;
        }

        #region Disposal

        protected override void Dispose(bool disposing)
        {
            if ( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #endregion

        #region Designer Code

        private void InitializeComponent()
        {
            this.tableTypeConfig = new NntpApp.controls.TableServerCategory();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.checkBoxSubNewsgroups = new System.Windows.Forms.CheckBox();
            this.checkBoxFolder = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxSubFilegroup = new System.Windows.Forms.CheckBox();
            this.linkLabelBrowse = new System.Windows.Forms.LinkLabel();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // tableTypeConfig
            // 
            this.tableTypeConfig.BackColor = System.Drawing.SystemColors.Control;
            this.tableTypeConfig.CanChangeSelection = true;
            this.tableTypeConfig.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tableTypeConfig.HeaderHeight = 18;
            this.tableTypeConfig.ItemHeight = 16;
            this.tableTypeConfig.Location = new System.Drawing.Point(16, 48);
            this.tableTypeConfig.Name = "tableTypeConfig";
            this.tableTypeConfig.ScrollBarAlwaysVisible = false;
            this.tableTypeConfig.SelectionMode = System.Windows.Forms.SelectionMode.One;
            this.tableTypeConfig.Size = new System.Drawing.Size(156, 136);
            this.tableTypeConfig.TabIndex = 1;
            this.tableTypeConfig.SelectionChanged += new NntpApp.controls.Table<NntpApp.nntp.server.ServerCategory>.SelectionChangedHandler(this.tableTypeConfig_SelectionChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonOK.Location = new System.Drawing.Point(408, 216);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonCancel.Location = new System.Drawing.Point(486, 216);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // textBoxPath
            // 
            this.textBoxPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.textBoxPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.textBoxPath.Enabled = false;
            this.textBoxPath.Location = new System.Drawing.Point(188, 80);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.Size = new System.Drawing.Size(296, 20);
            this.textBoxPath.TabIndex = 4;
            this.textBoxPath.TextChanged += new System.EventHandler(this.textBoxPath_TextChanged);
            // 
            // checkBoxSubNewsgroups
            // 
            this.checkBoxSubNewsgroups.Enabled = false;
            this.checkBoxSubNewsgroups.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxSubNewsgroups.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxSubNewsgroups.Location = new System.Drawing.Point(188, 108);
            this.checkBoxSubNewsgroups.Name = "checkBoxSubNewsgroups";
            this.checkBoxSubNewsgroups.Size = new System.Drawing.Size(248, 24);
            this.checkBoxSubNewsgroups.TabIndex = 5;
            this.checkBoxSubNewsgroups.Text = "Unterordner für Newsgroups";
            this.checkBoxSubNewsgroups.CheckedChanged += new System.EventHandler(this.checkBoxSubNewsgroups_CheckedChanged);
            // 
            // checkBoxFolder
            // 
            this.checkBoxFolder.Enabled = false;
            this.checkBoxFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxFolder.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxFolder.Location = new System.Drawing.Point(188, 52);
            this.checkBoxFolder.Name = "checkBoxFolder";
            this.checkBoxFolder.Size = new System.Drawing.Size(360, 24);
            this.checkBoxFolder.TabIndex = 6;
            this.checkBoxFolder.Text = "Unterschiedlichen Downloadordner verwenden:";
            this.checkBoxFolder.CheckedChanged += new System.EventHandler(this.checkBoxFolder_CheckedChanged);
            // 
            // label1
            // 
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(16, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(552, 23);
            this.label1.TabIndex = 7;
            this.label1.Text = "Je nach Art der Newsgroup können unterschiedliche Ordner konfiguriert werden.";
            // 
            // checkBoxSubFilegroup
            // 
            this.checkBoxSubFilegroup.Enabled = false;
            this.checkBoxSubFilegroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxSubFilegroup.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxSubFilegroup.Location = new System.Drawing.Point(188, 132);
            this.checkBoxSubFilegroup.Name = "checkBoxSubFilegroup";
            this.checkBoxSubFilegroup.Size = new System.Drawing.Size(248, 24);
            this.checkBoxSubFilegroup.TabIndex = 8;
            this.checkBoxSubFilegroup.Text = "Unterordner für Dateigruppen";
            this.checkBoxSubFilegroup.CheckedChanged += new System.EventHandler(this.checkBoxSubFilegroup_CheckedChanged);
            // 
            // linkLabelBrowse
            // 
            this.linkLabelBrowse.Enabled = false;
            this.linkLabelBrowse.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.linkLabelBrowse.LinkArea = new System.Windows.Forms.LinkArea(0, 9);
            this.linkLabelBrowse.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelBrowse.Location = new System.Drawing.Point(492, 83);
            this.linkLabelBrowse.Name = "linkLabelBrowse";
            this.linkLabelBrowse.Size = new System.Drawing.Size(80, 20);
            this.linkLabelBrowse.TabIndex = 9;
            this.linkLabelBrowse.TabStop = true;
            this.linkLabelBrowse.Text = "Auswählen";
            this.linkLabelBrowse.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelBrowse_LinkClicked);
            // 
            // AdditionalFolderConfigForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(570, 248);
            this.Controls.Add(this.linkLabelBrowse);
            this.Controls.Add(this.checkBoxSubFilegroup);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBoxFolder);
            this.Controls.Add(this.checkBoxSubNewsgroups);
            this.Controls.Add(this.textBoxPath);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.tableTypeConfig);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdditionalFolderConfigForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Erweiterte Ordner Einstellungen";
            this.Load += new System.EventHandler(this.AdditionalFolderConfigForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Every listed category except the one with code "ALL" becomes a row, so the "ALL" code
        /// never gets its own folder here.
        /// </summary>
        private void AdditionalFolderConfigForm_Load(object sender, System.EventArgs e)
        {
            foreach (ServerCategory category in ServerCategory.List)
            {
                if (category.Code != "ALL")
                {
                    tableTypeConfig.Items.Add(category);
                }
            }

            using (Graphics g = CreateGraphics())
            {
                WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
                WinUtil.FixButtons(g, buttonOK, buttonCancel);
            }
        }

        /// <summary>
        /// Turning the folder option off also clears the path. That raises TextChanged, so
        /// UpdateConfig runs there and again below, both times ending with Folder set to null.
        /// </summary>
        private void checkBoxFolder_CheckedChanged(object sender, System.EventArgs e)
        {
            bool enabled = checkBoxFolder.Checked;
            textBoxPath.Enabled = enabled;
            linkLabelBrowse.Enabled = enabled;
            checkBoxSubNewsgroups.Enabled = enabled;
            checkBoxSubFilegroup.Enabled = enabled;

            if (! enabled)
            {
                textBoxPath.Text = "";
            }

            UpdateConfig();
        }

      #region Selection

        private void tableTypeConfig_SelectionChanged(List<ServerCategory> selectedItems)
        {
            bool enabled = selectedItems.Count == 1;
            // Cleared first because the control assignments below raise CheckedChanged and
            // TextChanged events. With currentConfig null, UpdateConfig ignores them instead of
            // overwriting the newly selected entry with half-loaded control state.
            currentConfig = null;
            GroupTypeConfig config = null;

            if (enabled)
            {
                string code = selectedItems[0].Code;
                // A null entry is replaced by a new empty config stored back in the map, so later
                // edits have an object to land in.
                config = codeToConfig[code];
                if (config == null)
                {
                    config = new GroupTypeConfig();
                    codeToConfig[code] = config;
                }
            }

            if (enabled)
            {
                bool folder = config != null && StringUtil.IsNotEmpty(config.Folder);
                checkBoxFolder.Enabled = true;
                // Setting Checked runs checkBoxFolder_CheckedChanged, which sets the enabled state
                // of the path box and browse link and clears the path when false. The next two
                // lines then set the subfolder checkboxes to match.
                checkBoxFolder.Checked = folder;
                checkBoxSubFilegroup.Enabled = folder;
                checkBoxSubNewsgroups.Enabled = folder;
                textBoxPath.Text = folder ? config.Folder : "";
                checkBoxSubFilegroup.Checked = config != null && config.SubFilegroup;
                checkBoxSubNewsgroups.Checked = config != null && config.SubNewsgroup;
            }
            else
            {
                // With no row or several rows selected, every editing control is reset and
                // disabled.
                checkBoxFolder.Checked = false;
                checkBoxFolder.Enabled = false;
                checkBoxSubFilegroup.Enabled = false;
                checkBoxSubNewsgroups.Enabled = false;
                textBoxPath.Text = "";
            }

            // Assigned only after all controls hold the loaded values, so events from now on write
            // to this entry.
            currentConfig = config;
        }

        private void textBoxPath_TextChanged(object sender, System.EventArgs e)
        {
            UpdateConfig();
        }

        private void checkBoxSubNewsgroups_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateConfig();
        }

        private void checkBoxSubFilegroup_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateConfig();
        }

        /// <summary>
        /// Copies the control state into the selected entry. Folder is stored only when the folder
        /// option is checked and the path is non-empty; otherwise it becomes null, so an empty path
        /// means no separate folder.
        /// </summary>
        private void UpdateConfig()
        {
            if (currentConfig != null)
            {
                currentConfig.SubFilegroup = checkBoxSubFilegroup.Checked;
                currentConfig.SubNewsgroup = checkBoxSubNewsgroups.Checked;
                if (checkBoxFolder.Checked && StringUtil.IsNotEmpty(textBoxPath.Text))
                {
                    currentConfig.Folder = textBoxPath.Text;
                }
                else
                {
                    currentConfig.Folder = null;
                }
            }
        }

        private void linkLabelBrowse_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The folder picker opens at the typed path, or at the general download folder when
            // the box is empty.
            string folder = textBoxPath.Text;
            if (StringUtil.IsEmpty(folder))
            {
                folder = AppConfig.Instance.GetDownloadFolder();
            }
            folderBrowserDialog.SelectedPath = folder;

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxPath.Text = folderBrowserDialog.SelectedPath;
                UpdateConfig();
            }
        }

      #endregion

      #region OK / Cancel

        /// <summary>
        /// Setting DialogResult closes the modal dialog; entries already changed in the map stay
        /// changed.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

      #endregion
    }
}
