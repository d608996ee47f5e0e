/*
 * Shows a scrollable information dialog whose body a subclass builds in Init, plus an optional
 * confirmation checkbox whose state is remembered per message name. The constructor frames the
 * body with spacing and margin elements, lets Init append text through AddText, AddPara and
 * AddNewLine, trims trailing whitespace and flushes the rest into a text element. The static Show
 * method decides whether to display anything: it skips messages already confirmed in the
 * application config and names whose dialog is currently open, then records the checkbox outcome
 * when the form closes.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using NntpApp.util;
using NntpApp.util.layout;
using NntpApp.controls;
using NntpApp.nntp;

namespace NntpApp.forms
{
	public class InfoMsgForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox checkBoxConfirm;
		private System.Windows.Forms.Button buttonOK;
		protected LayoutControl layoutControl;

		private List<Element> elements = new List<Element>();
		private string text = "";
		private bool isModal;
		private bool confirmVisible;
		private bool confirmChecked;

		private static XResource resources = new XResource("Info Dialog");
		private static Set<string> visible = new Set<string>();

		public delegate InfoMsgForm CreateDlg(bool isModal);

		public InfoMsgForm(bool isModal, bool confirmVisible, bool confirmChecked)
		{
			this.isModal = isModal;
			this.confirmVisible = confirmVisible;
			this.confirmChecked = confirmChecked;
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;
			WinUtil.InitColors(this);
			this.buttonOK.Text = resources.OK;
			this.Text = resources.Title;
			checkBoxConfirm.Text = resources["confirm"];
			checkBoxConfirm.Visible = confirmVisible;
			checkBoxConfirm.Checked = confirmChecked;
			elements.Add(new ElVSpace(5));
			elements.Add(new ElMargin(8));
			// Init is virtual and called from the base constructor, so an override runs before the
			// subclass constructor body; fields that body assigns are still unset here.
			Init();
			elements.Add(new ElVSpace(5));
			// Only pending text is trimmed, and text already flushed by Init keeps its trailing
			// newlines. Example: AddPara("a") leaves "a\r\n\r\n", which is trimmed to "a".
			text = text.TrimEnd();
			FlushText();
			layoutControl.AddElements(elements);
		}

		protected virtual void Init()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InfoMsgForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// Dispose if closed as non-modal, so resources will be released
			if (!isModal) Dispose();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void InfoMsgForm_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixButtons(g, this.buttonOK);
			}
		}

		protected void AddText(string text)
		{
			if (text != null && text.Length > 0)
				this.text += text;
		}
		protected void AddPara(string text)
		{
			if (text != null && text.Length > 0)
				AddText(text + "\r\n\r\n");
		}
		protected void AddNewLine()
		{
			AddText("\r\n");
		}
		protected void FlushText()
		{
			// Pending text becomes one text element at the current end of the element list, so
			// flushing between AddText calls and other element additions keeps their order.
			if (text.Length > 0)
			{
				elements.Add(new ElText(layoutControl.Font, text));
				text = "";
			}
		}

		private void InfoMsgForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				Close();
		}

		private void layoutControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				Close();
		}

		private void checkBoxConfirm_CheckedChanged(object sender, EventArgs e)
		{
			this.confirmChecked = checkBoxConfirm.Checked;
		}

		public static void Show(string name, bool isModal, bool showAlways, Control parent, CreateDlg createForm)
		{
			try
			{
				if (parent == null)
					parent = ZalraDor.Instance;
				if (!showAlways)
				{
					if (IsConfirmed(name))
						return;
				}
				ThreadUtilWindows.RunInMainThreadWait(parent, delegate
				{
					if (IsVisible(name))
						return;
					InfoMsgForm form = createForm(isModal);
					if (form == null) return;
					// With the checkbox hidden, closing always counts as confirmed, so the message
					// will not reappear unless showAlways is true; with it shown, the checkbox
					// state is stored instead.
					form.FormClosed += delegate(object sender, FormClosedEventArgs e)
					{
						SetVisible(name, false);
						if (!form.confirmVisible)
							SetConfirmed(name, true);
						else if (form.confirmVisible)
							SetConfirmed(name, form.confirmChecked);
					};
					SetVisible(name, true);
					if (isModal)
					{
						form.ShowDialog(parent);
						SetVisible(name, false);
					}
					else
					{
						// A non-modal form returns at once and disposes itself when closed.
						form.Show();
					}
				});
			}
			catch (Exception ex)
			{
				AppLog.Log(ex);
			}
		}

		public static bool IsConfirmed(string name)
		{
			return AppConfig.Instance.GetBool(CfgKey(name), false);
		}

		public static void SetConfirmed(string name, bool confirm)
		{
			AppConfig.Instance.SetBool(CfgKey(name), confirm);
			AppConfig.Instance.Save();
		}
		private static string CfgKey(string name)
		{
			return "info_msg_confirm:" + name;
		}

		private static bool IsVisible(string name)
		{
			return visible.Contains(name);
		}
		private static void SetVisible(string name, bool isVisible)
		{
			if (isVisible)
				visible.Add(name);
			else
				visible.Remove(name);
		}

		private void InitializeComponent()
		{
			this.checkBoxConfirm = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.layoutControl = new NntpApp.util.layout.LayoutControl();
			this.SuspendLayout();
			// 
			// checkBoxConfirm
			// 
			this.checkBoxConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkBoxConfirm.AutoSize = true;
			this.checkBoxConfirm.Location = new System.Drawing.Point(12, 291);
			this.checkBoxConfirm.Name = "checkBoxConfirm";
			this.checkBoxConfirm.Size = new System.Drawing.Size(61, 17);
			this.checkBoxConfirm.TabIndex = 1;
			this.checkBoxConfirm.Text = "Confirm";
			this.checkBoxConfirm.UseVisualStyleBackColor = true;
			this.checkBoxConfirm.CheckedChanged += new System.EventHandler(this.checkBoxConfirm_CheckedChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOK.Location = new System.Drawing.Point(338, 287);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// layoutControl
			// 
			this.layoutControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
			this.layoutControl.AutoScroll = true;
			this.layoutControl.AutoScrollMargin = new System.Drawing.Size(5, 5);
			this.layoutControl.AutoScrollMinSize = new System.Drawing.Size(0, 10);
			this.layoutControl.BackColor = System.Drawing.Color.White;
			this.layoutControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.layoutControl.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.layoutControl.Location = new System.Drawing.Point(12, 12);
			this.layoutControl.Name = "layoutControl";
			this.layoutControl.Size = new System.Drawing.Size(401, 267);
			this.layoutControl.TabIndex = 0;
			this.layoutControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.layoutControl_KeyDown);
			// 
			// InfoMsgForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(425, 320);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.checkBoxConfirm);
			this.Controls.Add(this.layoutControl);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InfoMsgForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "InfoMsgForm";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.InfoMsgForm_FormClosed);
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.InfoMsgForm_Layout);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.InfoMsgForm_KeyDown);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
