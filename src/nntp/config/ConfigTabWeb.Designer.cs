using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;

namespace NntpApp.nntp.config {

    partial class ConfigTabWeb {
        private System.ComponentModel.IContainer components;
        private CheckBox checkBoxWebServer;
        private CheckBox checkBoxNetwork;
        private Label labelPort;
        private NumericTextBox textBoxPort;
        private LinkLabel linkLabelOpen;
        private Label labelTheme;
        private ComboBox comboBoxTheme;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.checkBoxWebServer = new CheckBox();
            this.checkBoxNetwork = new CheckBox();
            this.labelPort = new Label();
            this.textBoxPort = new NumericTextBox();
            this.linkLabelOpen = new LinkLabel();
            this.labelTheme = new Label();
            this.comboBoxTheme = new ComboBox();
            this.SuspendLayout();
            // 
            // checkBoxWebServer
            // 
            this.checkBoxWebServer.AutoSize = true;
            this.checkBoxWebServer.Location = new Point(24, 30);
            this.checkBoxWebServer.Name = "checkBoxWebServer";
            this.checkBoxWebServer.Size = new Size(111, 17);
            this.checkBoxWebServer.TabIndex = 1;
            this.checkBoxWebServer.Text = "Enable webserver";
            this.checkBoxWebServer.UseVisualStyleBackColor = true;
            this.checkBoxWebServer.CheckedChanged += new EventHandler(this.checkBoxWebServer_CheckedChanged);
            // 
            // checkBoxNetwork
            // 
            this.checkBoxNetwork.AutoSize = true;
            this.checkBoxNetwork.Location = new Point(24, 102);
            this.checkBoxNetwork.Name = "checkBoxNetwork";
            this.checkBoxNetwork.Size = new Size(193, 17);
            this.checkBoxNetwork.TabIndex = 3;
            this.checkBoxNetwork.Text = "Allow network access to webserver";
            this.checkBoxNetwork.UseVisualStyleBackColor = true;
            this.checkBoxNetwork.CheckedChanged += new EventHandler(this.checkBoxNetwork_CheckedChanged);
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new Point(21, 58);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new Size(83, 13);
            this.labelPort.TabIndex = 4;
            this.labelPort.Text = "Webserver port:";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Location = new Point(111, 55);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new Size(44, 20);
            this.textBoxPort.TabIndex = 2;
            this.textBoxPort.TextChanged += new EventHandler(this.textBoxPort_TextChanged);
            // 
            // linkLabelOpen
            // 
            this.linkLabelOpen.AutoSize = true;
            this.linkLabelOpen.LinkColor = Color.Navy;
            this.linkLabelOpen.Location = new Point(21, 132);
            this.linkLabelOpen.Name = "linkLabelOpen";
            this.linkLabelOpen.Size = new Size(85, 13);
            this.linkLabelOpen.TabIndex = 4;
            this.linkLabelOpen.TabStop = true;
            this.linkLabelOpen.Text = "http://localhost/";
            this.linkLabelOpen.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOpen_LinkClicked);
            // 
            // labelTheme
            // 
            this.labelTheme.AutoSize = true;
            this.labelTheme.Location = new Point(21, 174);
            this.labelTheme.Name = "labelTheme";
            this.labelTheme.Size = new Size(43, 13);
            this.labelTheme.TabIndex = 7;
            this.labelTheme.Text = "Theme:";
            // 
            // comboBoxTheme
            // 
            this.comboBoxTheme.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxTheme.FormattingEnabled = true;
            this.comboBoxTheme.Location = new Point(70, 169);
            this.comboBoxTheme.Name = "comboBoxTheme";
            this.comboBoxTheme.Size = new Size(95, 21);
            this.comboBoxTheme.TabIndex = 5;
            // 
            // ConfigTabWeb
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.comboBoxTheme);
            this.Controls.Add(this.labelTheme);
            this.Controls.Add(this.linkLabelOpen);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.checkBoxNetwork);
            this.Controls.Add(this.checkBoxWebServer);
            this.Name = "ConfigTabWeb";
            this.Size = new Size(615, 420);
            this.Load += new EventHandler(this.ConfigTabWeb_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
