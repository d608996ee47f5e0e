/*
 * Provides the download settings tab, which copies values from AppConfig into its controls in
 * CfgLoad and writes them back in CfgSave, ending with AppConfig.Instance.Save. The settings cover
 * the download folder, the speed limit, the number of connections, the connection speed, the NNTP
 * port and SSL. The port and SSL controls depend on each other: InitPortConfig rebuilds the port
 * choices whenever the SSL state is loaded or toggled, and it may write a reset port to the config
 * straight away. Per-category folder settings are kept in a map that the additional-folder dialog
 * edits on a copy. Event handlers keep dependent controls enabled or disabled to match their check
 * boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NntpApp.util;
using NntpApp.nntp.server;
using NntpApp.nntp;

namespace NntpApp.nntp.config {
  public class ConfigTabDownload : ConfigTab {
    /// <summary>
    /// Supplies the translated control texts, the port tooltip, the SSL label and the connection
    /// warning strings.
    /// </summary>
    private static XResource resources = new XResource("Config: Download");
    
    /// <summary>
    /// Keyed by category code. Filled in CfgLoad and written back in CfgSave.
    /// </summary>
    private Map<string, GroupTypeConfig> groupTypeDownloadConfig = new Map<string, GroupTypeConfig>();
    
    /// <summary>
    /// Set through SetConfigTarget and read only in CfgSelected, where the Limitation target moves
    /// focus to the speed-limit controls.
    /// </summary>
    private ConfigTarget target;
    private CheckBox checkBoxDownloadNewsgroup;
    private CheckBox checkBoxDownloadThread;
    private TextBox textDownloadFolder;
    private Label label6;
    private ComboBox comboBoxUnit;
    private TextBox textBoxSpeed;
    private CheckBox checkBoxLimitSpeed;
    private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    private Label labelCon;
    private ComboBox comboBoxConnections;
    private Label label1;
    private ComboBox comboBoxSpeed;
    private CheckBox checkBoxPort;
    private ComboBox comboBoxPort;
    private LinkLabel linkLabelAdditionalFolder;
    private LinkLabel linkLabelSelDownloadFolder;
    private CheckBox checkBoxSSL;
    private ToolTip toolTip;
    private System.ComponentModel.IContainer components;

    public ConfigTabDownload() {
      InitializeComponent();

      // These must be the static instances, because CfgLoad selects by reference to them.
      comboBoxUnit.Items.Add(Unit.KBitPerSecond);
      comboBoxUnit.Items.Add(Unit.KBytePerSecond);
      
      // CfgLoad looks for the stored rate among comboBoxSpeed's items, so the constructor fills
      // the list here, before any load.
      this.InitComboSpeed();
      WinUtil.Translate(resources, label6, linkLabelSelDownloadFolder, checkBoxDownloadNewsgroup, checkBoxDownloadThread, linkLabelAdditionalFolder, label1, checkBoxLimitSpeed, labelCon, checkBoxPort);

      // Both port controls get the same tooltip because together they state a single setting.
      String tp  = resources["label2"];
      toolTip.SetToolTip(checkBoxPort, tp);
      toolTip.SetToolTip(comboBoxPort, tp);
      checkBoxSSL.Text = resources["use_ssl"];
    }

    /// <summary>
    /// Num is the value persisted as "SpeedLimit.Unit"; text is what the combo box displays.
    /// </summary>
    private class Unit {
      public static readonly Unit KBitPerSecond = new Unit("kbit/s", 0);
      public static readonly Unit KBytePerSecond = new Unit("kbyte/s", 1);
      private string text;
      public int Num;

      public Unit(String text, int num) {
        this.text = text;
        this.Num = num;
      }
      public override string ToString() {
        return text;
      }
    }

    /// <summary>
    /// CfgSave stores BytePerSecond, and CfgLoad selects the preset whose value equals the stored
    /// one exactly.
    /// </summary>
    private class Speed {
      public String Name;
      public int BytePerSecond;

      public Speed(String name, int bytePerSecond) {
        this.Name = name;
        this.BytePerSecond = bytePerSecond;
      }

      public override String ToString() {
        return Name;
      }
    }

    private void InitComboSpeed() {
      // Converts kbit/s to byte/s: 1 kbit = 1000 bits = 125 bytes, so 768 kbit/s is 96000 byte/s.
      int e = 125;
      // The empty first entry with 0 is the fallback selected when the stored speed matches no
      // preset.
      Speed[] speedArray = new Speed[] { new Speed("", 0),
                                         new Speed("Modem 56 Kbps", 56 * e),
                                         new Speed("ISDN 64 Kbps", 64 * e),
                                         new Speed("DSL 768 Kbps", 768 * e),
                                         new Speed("DSL 1000 Kbps", 1000 * e),
                                         new Speed("DSL 1536 Kbps", 1536 * e),
                                         new Speed("DSL 2000 Kbps", 2000 * e),
                                         new Speed("DSL 3000 Kbps", 3000 * e),
                                         new Speed("DSL 4000 Kbps", 4000 * e),
                                         new Speed("DSL 5000 Kbps", 5000 * e),
                                         new Speed("DSL 6000 Kbps", 6000 * e),
                                         new Speed("DSL 8000 Kbps", 8000 * e),
                                         new Speed("DSL 10000 Kbps", 10000 * e),
                                         new Speed("DSL 16000 Kbps", 16000 * e)
                                       };
      foreach (Speed s in speedArray) {
        this.comboBoxSpeed.Items.Add(s);
      }
    }

    public void SetConfigTarget(ConfigTarget target) {
      this.target = target;      
    }

    public override void CfgSelected() {
      if (target == ConfigTarget.Limitation) {
        checkBoxLimitSpeed.Focus();
        // The speed box is focused only when limiting is on; otherwise it is disabled.
        if (checkBoxLimitSpeed.Checked) {
          textBoxSpeed.Focus();
        }
      }
    }

    public override void CfgLoad() {
      this.textDownloadFolder.Text = AppConfig.Instance.GetDownloadFolder();
      this.checkBoxDownloadNewsgroup.Checked  = AppConfig.Instance.GetDownloadFolderNewsgroup();
      this.checkBoxDownloadThread.Checked = AppConfig.Instance.GetDownloadFolderFilegroup();
      int unit = AppConfig.Instance.GetSpeedLimitUnit();
      // Stored unit 0 means kbit/s; any other value means kbyte/s. This must match Unit.Num as
      // saved in CfgSave.
      if (unit == 0) {
        this.comboBoxUnit.SelectedItem = Unit.KBitPerSecond;
      } else {
        this.comboBoxUnit.SelectedItem = Unit.KBytePerSecond;
      }
      this.textBoxSpeed.Text = AppConfig.Instance.GetSpeedLimitValue().ToString(); 
      this.checkBoxLimitSpeed.Checked = AppConfig.Instance.GetSpeedLimitEnabled();
      // Called directly because assigning the same Checked value raises no CheckedChanged event.
      this.CheckedChanged();
      
      // Administrators may choose up to 30 connections, everyone else up to 12.
      int maxCon = Program.IsAdmin ? 30 : 12;
      int con = AppConfig.Instance.GetNntpConnections();
      for (int i = 1; i <= maxCon; i++) {
        comboBoxConnections.Items.Add(i.ToString());
      }
      // If the stored count is above maxCon, nothing gets selected, and CfgSave then stores 5.
      // This raises SelectedIndexChanged, but no warning appears because the value equals the
      // stored one.
      comboBoxConnections.SelectedItem = con.ToString();

      // Example: a stored 96000 matches "DSL 768 Kbps" at index 3 and the loop stops there. A
      // stored 100000 matches nothing, so index 0 is selected further down.
      int speed = AppConfig.Instance.GetConnectionSpeed();
      bool speedMatch = false;
      for (int i = 0; i < comboBoxSpeed.Items.Count; i++) {
        if (((Speed)comboBoxSpeed.Items[i]).BytePerSecond == speed) {
          speedMatch = true;
          comboBoxSpeed.SelectedIndex = i;
          break;
        }
      }
      // Builds the port list for the stored SSL flag before the SSL box is set. If setting Checked
      // below changes the box, its CheckedChanged handler runs InitPortConfig again with that same
      // flag.
      InitPortConfig(AppConfig.Instance.GetEnableSSL());
      
      this.checkBoxSSL.Enabled = NewsServerList.Instance.GetSSLAvailable();
      this.checkBoxSSL.Checked = AppConfig.Instance.GetEnableSSL();
      if (!speedMatch) {
        this.comboBoxSpeed.SelectedIndex = 0;
      }

      GroupTypeConfig gtc;
      foreach (ServerCategory cat in ServerCategory.List) {
        // The "ALL" category has no folder settings of its own.
        if (cat.Code != "ALL") {
          gtc = new GroupTypeConfig();
          gtc.Folder = AppConfig.Instance.GetDownloadFolderType(cat.Code);
          gtc.SubFilegroup = AppConfig.Instance.GetDownloadFolderFilegroupType(cat.Code);
          gtc.SubNewsgroup = AppConfig.Instance.GetDownloadFolderNewsgroupType(cat.Code);
          this.groupTypeDownloadConfig[cat.Code] = gtc;
        }
      }
    }

    /// <summary>
    /// Example without SSL: with available ports {119, 8080} and stored port 8080, the combo lists
    /// 8080 and the port box is ticked. With only {119} available, the port box is disabled and
    /// unticked.
    /// </summary>
    private void InitPortConfig(bool ssl) {
      int port = AppConfig.Instance.GetNntpPort();
      Set<int> availablePortSet = new Set<int>(NewsServerList.Instance.GetAvailablePorts(ssl));
      // A stored port that no server offers is reset to the standard port (563 with SSL, 119
      // without). It is written to the config at once, not on save. If the list is empty, the
      // stored port is kept.
      if (availablePortSet.Count > 0 && !availablePortSet.Contains(port)) {
        port = ssl ? 563 : 119;

        AppConfig.Instance.SetNntpPort(port);
      }

      comboBoxPort.Items.Clear();
      if (availablePortSet.Count >= 2) {   // Standard-Port wurde bereits ermittelt, deshalb 2 statt 1
        this.checkBoxPort.Enabled = true;
        // Removes the standard port so the combo offers only the non-standard ports that a
        // restriction can choose.
        availablePortSet.Remove(ssl ? 563 : 119);
        foreach (int p in availablePortSet.GetEntriesSortedList()) {
          comboBoxPort.Items.Add(p);
        }

        // Either standard port counts as "no restriction", whatever the SSL state.
        if (port == 119 || port == 563) {
          checkBoxPort.Checked = false;
        } else {
          checkBoxPort.Checked = true;
          // Works because SelectedItem finds the boxed int by value equality among the boxed
          // items.
          comboBoxPort.SelectedItem = port;
        }
      } else {
        checkBoxPort.Enabled = false;
        checkBoxPort.Checked = false;
      }
    }

    /// <summary>
    /// Calls ForceReload on the server list only when the port actually changes.
    /// </summary>
    private void SavePortConfig() {
      // Falls back to the standard port for the chosen SSL state unless a restricted port is
      // ticked and selected.
      int port = checkBoxSSL.Checked ? 563 : 119;
      // comboBoxPort.Enabled follows checkBoxPort.Checked through checkBoxPort_CheckedChanged.
      if (checkBoxPort.Enabled && checkBoxPort.Checked && comboBoxPort.Enabled) {
        Object o = comboBoxPort.SelectedItem;
        if (o != null) {
          port = (int)o;
        }
        
      }
      if (AppConfig.Instance.GetNntpPort() != port) {
        AppConfig.Instance.SetNntpPort(port);
        NewsServerList.Instance.ForceReload();
      }

    }


    /// <summary>
    /// SavePortConfig runs before the SSL flag is stored, but it reads the SSL state from the check
    /// box, so its default port already matches the new state. If both the port and SSL change,
    /// ForceReload is called twice.
    /// </summary>
    public override void CfgSave() {
      AppConfig.Instance.SetDownloadFolderNewsgroup(this.checkBoxDownloadNewsgroup.Checked);
      AppConfig.Instance.SetDownloadFolderFilegroup(this.checkBoxDownloadThread.Checked);
      AppConfig.Instance.SetDownloadFolder(this.textDownloadFolder.Text);
      // Uses the folder read back from the config, not the raw text box value.
      DownloadFolderWatcher.Instance.Init(AppConfig.Instance.GetDownloadFolder());

      // CfgLoad always selects one of the two Unit instances, so after a load this cast has an
      // item.
      AppConfig.Instance.Set("SpeedLimit.Unit", ((Unit)this.comboBoxUnit.SelectedItem).Num);
      // Non-numeric text is saved as 0.
      AppConfig.Instance.Set("SpeedLimit.Value", StringUtil.ToInt(this.textBoxSpeed.Text, 0));
      AppConfig.Instance.SetBool("SpeedLimit.Enabled", this.checkBoxLimitSpeed.Checked);
      
      // With no selection, for example when the stored count was above the maximum offered, 5 is
      // saved.
      int con = StringUtil.ToInt((string)comboBoxConnections.SelectedItem, 5);
      AppConfig.Instance.SetNntpConnections(con);
      AppConfig.Instance.InitDownloadSpeed();
      // After CfgLoad the speed combo always has a selection, because index 0 is the fallback.
      Speed s = (Speed) comboBoxSpeed.SelectedItem;
      AppConfig.Instance.SetConnectionSpeed(s.BytePerSecond);

      SavePortConfig();

      bool ssl = checkBoxSSL.Checked;
      if (AppConfig.Instance.GetEnableSSL() != ssl) {
        AppConfig.Instance.SetEnableSSL(ssl);
        NewsServerList.Instance.ForceReload();
      }
      
      GroupTypeConfig gtc;
      string folder;
      foreach (ServerCategory cat in ServerCategory.List) {
        if (cat.Code != "ALL") {
          gtc = groupTypeDownloadConfig[cat.Code];
          // A null entry leaves that category's stored settings unchanged.
          if (gtc != null) {
            folder = gtc.Folder;
            // An empty category folder is stored as null.
            if (StringUtil.IsEmpty(folder)) {
              folder = null;
            }
            AppConfig.Instance.SetDownloadFolderType(cat.Code, folder);
            AppConfig.Instance.SetDownloadFolderFilegroupType(cat.Code, gtc.SubFilegroup);
            AppConfig.Instance.SetDownloadFolderNewsgroupType(cat.Code, gtc.SubNewsgroup);
          }
        }
      }

      // Persists all the setters above, together with any port reset that InitPortConfig already
      // wrote.
      AppConfig.Instance.Save();
    }


    /// <summary>
    /// components owns the tooltip, so disposing it also releases the tooltip.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (this.components != null) {
          this.components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and places the controls and wires their events. The German texts set here are passed
    /// to WinUtil.Translate in the constructor, and the SSL text is replaced from resources.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.checkBoxDownloadNewsgroup = new System.Windows.Forms.CheckBox();
      this.checkBoxDownloadThread = new System.Windows.Forms.CheckBox();
      this.textDownloadFolder = new System.Windows.Forms.TextBox();
      this.label6 = new System.Windows.Forms.Label();
      this.comboBoxUnit = new System.Windows.Forms.ComboBox();
      this.textBoxSpeed = new System.Windows.Forms.TextBox();
      this.checkBoxLimitSpeed = new System.Windows.Forms.CheckBox();
      this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
      this.labelCon = new System.Windows.Forms.Label();
      this.comboBoxConnections = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.comboBoxSpeed = new System.Windows.Forms.ComboBox();
      this.checkBoxPort = new System.Windows.Forms.CheckBox();
      this.comboBoxPort = new System.Windows.Forms.ComboBox();
      this.linkLabelAdditionalFolder = new System.Windows.Forms.LinkLabel();
      this.linkLabelSelDownloadFolder = new System.Windows.Forms.LinkLabel();
      this.checkBoxSSL = new System.Windows.Forms.CheckBox();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.SuspendLayout();
      // 
      // checkBoxDownloadNewsgroup
      // 
      this.checkBoxDownloadNewsgroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkBoxDownloadNewsgroup.ImeMode = ImeMode.NoControl;
      this.checkBoxDownloadNewsgroup.Location = new System.Drawing.Point(24, 76);
      this.checkBoxDownloadNewsgroup.Name = "checkBoxDownloadNewsgroup";
      this.checkBoxDownloadNewsgroup.Size = new System.Drawing.Size(540, 24);
      this.checkBoxDownloadNewsgroup.TabIndex = 3;
      this.checkBoxDownloadNewsgroup.Text = "Downloads in Unterverzeichnisse mit Namen der Newsgroup speichern.";
      // 
      // checkBoxDownloadThread
      // 
      this.checkBoxDownloadThread.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkBoxDownloadThread.ImeMode = ImeMode.NoControl;
      this.checkBoxDownloadThread.Location = new System.Drawing.Point(24, 100);
      this.checkBoxDownloadThread.Name = "checkBoxDownloadThread";
      this.checkBoxDownloadThread.Size = new System.Drawing.Size(544, 24);
      this.checkBoxDownloadThread.TabIndex = 4;
      this.checkBoxDownloadThread.Text = "Dateigruppen in eigene Unterverzeichnisse speichern.";
      // 
      // textDownloadFolder
      // 
      this.textDownloadFolder.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
      this.textDownloadFolder.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
      this.textDownloadFolder.Location = new System.Drawing.Point(24, 48);
      this.textDownloadFolder.Name = "textDownloadFolder";
      this.textDownloadFolder.Size = new System.Drawing.Size(452, 20);
      this.textDownloadFolder.TabIndex = 1;
      // 
      // label6
      // 
      this.label6.ImeMode = ImeMode.NoControl;
      this.label6.Location = new System.Drawing.Point(24, 24);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(480, 20);
      this.label6.TabIndex = 22;
      this.label6.Text = "Dateien in folgenden Ordner speichern:";
      this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // comboBoxUnit
      // 
      this.comboBoxUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxUnit.Location = new System.Drawing.Point(76, 236);
      this.comboBoxUnit.Name = "comboBoxUnit";
      this.comboBoxUnit.Size = new System.Drawing.Size(60, 21);
      this.comboBoxUnit.TabIndex = 9;
      // 
      // textBoxSpeed
      // 
      this.textBoxSpeed.Location = new System.Drawing.Point(24, 236);
      this.textBoxSpeed.Name = "textBoxSpeed";
      this.textBoxSpeed.Size = new System.Drawing.Size(48, 20);
      this.textBoxSpeed.TabIndex = 8;
      // 
      // checkBoxLimitSpeed
      // 
      this.checkBoxLimitSpeed.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkBoxLimitSpeed.ImeMode = ImeMode.NoControl;
      this.checkBoxLimitSpeed.Location = new System.Drawing.Point(24, 212);
      this.checkBoxLimitSpeed.Name = "checkBoxLimitSpeed";
      this.checkBoxLimitSpeed.Size = new System.Drawing.Size(448, 24);
      this.checkBoxLimitSpeed.TabIndex = 7;
      this.checkBoxLimitSpeed.Text = "Downloadgeschwindigkeit begrenzen auf:";
      this.checkBoxLimitSpeed.CheckedChanged += new System.EventHandler(this.checkBoxLimitSpeed_CheckedChanged);
      // 
      // labelCon
      // 
      this.labelCon.ImeMode = ImeMode.NoControl;
      this.labelCon.Location = new System.Drawing.Point(20, 272);
      this.labelCon.Name = "labelCon";
      this.labelCon.Size = new System.Drawing.Size(204, 24);
      this.labelCon.TabIndex = 32;
      this.labelCon.Text = "Anzahl Verbindungen zum Newsserver:";
      this.labelCon.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // comboBoxConnections
      // 
      this.comboBoxConnections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxConnections.Location = new System.Drawing.Point(220, 272);
      this.comboBoxConnections.Name = "comboBoxConnections";
      this.comboBoxConnections.Size = new System.Drawing.Size(48, 21);
      this.comboBoxConnections.TabIndex = 10;
      this.comboBoxConnections.SelectedIndexChanged += new System.EventHandler(this.comboBoxConnections_SelectedIndexChanged);
      // 
      // label1
      // 
      this.label1.ImeMode = ImeMode.NoControl;
      this.label1.Location = new System.Drawing.Point(24, 156);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(348, 24);
      this.label1.TabIndex = 33;
      this.label1.Text = "Internet Geschwindigkeit:";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // comboBoxSpeed
      // 
      this.comboBoxSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxSpeed.Location = new System.Drawing.Point(24, 180);
      this.comboBoxSpeed.MaxDropDownItems = 12;
      this.comboBoxSpeed.Name = "comboBoxSpeed";
      this.comboBoxSpeed.Size = new System.Drawing.Size(120, 21);
      this.comboBoxSpeed.TabIndex = 6;
      // 
      // checkBoxPort
      // 
      this.checkBoxPort.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkBoxPort.ImeMode = ImeMode.NoControl;
      this.checkBoxPort.Location = new System.Drawing.Point(20, 304);
      this.checkBoxPort.Name = "checkBoxPort";
      this.checkBoxPort.Size = new System.Drawing.Size(216, 24);
      this.checkBoxPort.TabIndex = 11;
      this.checkBoxPort.Text = "Begrenzung auf Newsserver mit Port:";
      this.checkBoxPort.CheckedChanged += new System.EventHandler(this.checkBoxPort_CheckedChanged);
      // 
      // comboBoxPort
      // 
      this.comboBoxPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxPort.Enabled = false;
      this.comboBoxPort.Location = new System.Drawing.Point(224, 304);
      this.comboBoxPort.Name = "comboBoxPort";
      this.comboBoxPort.Size = new System.Drawing.Size(52, 21);
      this.comboBoxPort.TabIndex = 12;
      // 
      // linkLabelAdditionalFolder
      // 
      this.linkLabelAdditionalFolder.ImeMode = ImeMode.NoControl;
      this.linkLabelAdditionalFolder.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
      this.linkLabelAdditionalFolder.LinkColor = System.Drawing.Color.DarkBlue;
      this.linkLabelAdditionalFolder.Location = new System.Drawing.Point(24, 128);
      this.linkLabelAdditionalFolder.Name = "linkLabelAdditionalFolder";
      this.linkLabelAdditionalFolder.Size = new System.Drawing.Size(400, 23);
      this.linkLabelAdditionalFolder.TabIndex = 5;
      this.linkLabelAdditionalFolder.Text = "Erweiterte Ordner Einstellungen";
      this.linkLabelAdditionalFolder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelAdditionalFolder_LinkClicked);
      // 
      // linkLabelSelDownloadFolder
      // 
      this.linkLabelSelDownloadFolder.ImeMode = ImeMode.NoControl;
      this.linkLabelSelDownloadFolder.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
      this.linkLabelSelDownloadFolder.LinkColor = System.Drawing.Color.DarkBlue;
      this.linkLabelSelDownloadFolder.Location = new System.Drawing.Point(484, 52);
      this.linkLabelSelDownloadFolder.Name = "linkLabelSelDownloadFolder";
      this.linkLabelSelDownloadFolder.Size = new System.Drawing.Size(100, 16);
      this.linkLabelSelDownloadFolder.TabIndex = 2;
      this.linkLabelSelDownloadFolder.Text = "Select...";
      this.linkLabelSelDownloadFolder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSelDownloadFolder_LinkClicked);
      // 
      // checkBoxSSL
      // 
      this.checkBoxSSL.AutoSize = true;
      this.checkBoxSSL.Location = new System.Drawing.Point(20, 334);
      this.checkBoxSSL.Name = "checkBoxSSL";
      this.checkBoxSSL.Size = new System.Drawing.Size(198, 17);
      this.checkBoxSSL.TabIndex = 13;
      this.checkBoxSSL.Text = "Use SSL encryption for downloading";
      this.checkBoxSSL.UseVisualStyleBackColor = true;
      this.checkBoxSSL.CheckedChanged += new System.EventHandler(this.checkBoxSSL_CheckedChanged);
      // 
      // ConfigTabDownload
      // 
      this.Controls.Add(this.checkBoxSSL);
      this.Controls.Add(this.linkLabelSelDownloadFolder);
      this.Controls.Add(this.linkLabelAdditionalFolder);
      this.Controls.Add(this.comboBoxConnections);
      this.Controls.Add(this.comboBoxPort);
      this.Controls.Add(this.checkBoxPort);
      this.Controls.Add(this.comboBoxSpeed);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.labelCon);
      this.Controls.Add(this.comboBoxUnit);
      this.Controls.Add(this.textBoxSpeed);
      this.Controls.Add(this.checkBoxLimitSpeed);
      this.Controls.Add(this.checkBoxDownloadNewsgroup);
      this.Controls.Add(this.checkBoxDownloadThread);
      this.Controls.Add(this.textDownloadFolder);
      this.Controls.Add(this.label6);
      this.Name = "ConfigTabDownload";
      this.Load += new System.EventHandler(this.ConfigTabDownload_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// Enables or disables the speed text box and its unit combo together. CfgLoad and the check
    /// box handler both call this.
    /// </summary>
    private void CheckedChanged() {
      this.comboBoxUnit.Enabled = this.textBoxSpeed.Enabled = checkBoxLimitSpeed.Checked;
    }

    private void checkBoxLimitSpeed_CheckedChanged(object sender, EventArgs e) {
      CheckedChanged();
    }

    /// <summary>
    /// Creates a Graphics for this control for the FixLayout calls and disposes it afterwards. Each
    /// call pairs a leading label or check box with the combo box beside it.
    /// </summary>
    private void ConfigTabDownload_Load(object sender, EventArgs e) {
      using (System.Drawing.Graphics g = CreateGraphics()) {
        WinUtil.FixLayout(g, labelCon, comboBoxConnections);
        WinUtil.FixLayout(g, checkBoxPort, comboBoxPort);
      }
    }

    /// <summary>
    /// SavePortConfig reads this enabled state to decide whether the restricted port applies.
    /// </summary>
    private void checkBoxPort_CheckedChanged(object sender, EventArgs e) {
      comboBoxPort.Enabled = checkBoxPort.Checked;
    }
    /// <summary>
    /// Never reset, so the connection warning appears at most once for each instance of the tab.
    /// </summary>
    private bool highConWarningShown = false;
    private void comboBoxConnections_SelectedIndexChanged(object sender, EventArgs e) {
      // With no selection the count is 0, which never warns. Example: if the saved count is 4 and
      // the user picks 10, the warning appears. If the user then picks 12, nothing appears because
      // the flag is already set.
      int con = StringUtil.ToInt((string)comboBoxConnections.SelectedItem, 0);
      // Warns at most once per tab instance, and only when 8 or more connections differ from the
      // saved count.
      if (con >= 8 && AppConfig.Instance.GetNntpConnections() != con && !highConWarningShown) {
        highConWarningShown = true;
        String txt = (resources["con_inf_1"] + "\n" + resources["con_inf_2"]).Trim();
        MessageBox.Show(this, txt, resources["con_inf"], MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
    }

    /// <summary>
    /// The copy means that cancelling the dialog leaves the map that CfgSave writes unchanged.
    /// </summary>
    private void linkLabelAdditionalFolder_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      // The dialog edits hs. The field is replaced only when the dialog returns OK.
      Map<string, GroupTypeConfig> hs = new Map<string, GroupTypeConfig>(this.groupTypeDownloadConfig);
      using (AdditionalFolderConfigForm af = new AdditionalFolderConfigForm(hs)) {
          if (af.ShowDialog(this) == DialogResult.OK) {
            this.groupTypeDownloadConfig = hs;
          }
        }
    }
    /// <summary>
    /// Opens the browser at the current text. If it is cancelled, the text box keeps its value.
    /// </summary>
    private void linkLabelSelDownloadFolder_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      this.folderBrowserDialog.SelectedPath = this.textDownloadFolder.Text;
      if (this.folderBrowserDialog.ShowDialog() == DialogResult.OK) {
        this.textDownloadFolder.Text = this.folderBrowserDialog.SelectedPath;
      }
    }

    /// <summary>
    /// Each toggle rebuilds the port choices for the new state from the stored port, so a port
    /// picked in the combo but not yet saved is dropped.
    /// </summary>
    private void checkBoxSSL_CheckedChanged(object sender, EventArgs e) {
      InitPortConfig(checkBoxSSL.Checked);
    }
  }
}
