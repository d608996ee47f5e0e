/*
 * Modal picker that builds one flat 28x28 button for each colour in a fixed table, each with its
 * XColor kept in Tag. A click copies that colour into selectedColor, sets DialogResult to OK and
 * closes. Cancel or Escape ends with Cancel through the designer's DialogResult and CancelButton
 * settings, and SelectedColor keeps its default.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
	/// <summary>
	/// Picks the colour of the own nickname from colours that stay readable on the white chat
	/// background; a click on one ends the dialog with OK.
	/// </summary>
	public class SelectChatColorForm : Form
	{
		private static XResource resources = new XResource("Chat: Select Color");

		private static readonly XColor[] Colors = {
			XColor.Black, XColor.DimGray, XColor.DarkRed, XColor.FromArgb(178, 34, 34), XColor.FromArgb(210, 105, 30),
			XColor.FromArgb(128, 128, 0), XColor.DarkGreen, XColor.GreenGB, XColor.FromArgb(0, 128, 128), XColor.Blue,
			XColor.DarkBlue, XColor.DarkSlateBlue, XColor.FromArgb(128, 0, 128), XColor.FromArgb(199, 21, 133)
		};

		/// <summary>
		/// Stays ChatUtil.DefaultUserColor unless a colour button is clicked, so a caller that
		/// reads it after Cancel gets that default.
		/// </summary>
		private XColor selectedColor = ChatUtil.DefaultUserColor;

		private FlowLayoutPanel panelColors;
		private Button buttonCancel;
		private System.ComponentModel.Container components = null;

		public SelectChatColorForm()
		{
			InitializeComponent();

			Icon = ZalraDor.AppIcon;
			Text = resources.Title;
			buttonCancel.Text = resources.Cancel;
			foreach (XColor color in Colors)
			{
				Button button = new Button();
				button.FlatStyle = FlatStyle.Flat;
				button.Size = new Size(28, 28);
				button.BackColor = WinUtil.ToColor(color);
				button.Tag = color;
				button.Click += new EventHandler(button_Click);
				panelColors.Controls.Add(button);
			}
		}

		public XColor SelectedColor
		{
			get { return selectedColor; }
		}

		private void button_Click(object sender, EventArgs e)
		{
			// Tag holds the XColor stored in the constructor, so this is the exact colour painted
			// on the clicked button.
			selectedColor = (XColor)((Button)sender).Tag;
			DialogResult = DialogResult.OK;
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.panelColors = new System.Windows.Forms.FlowLayoutPanel();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// panelColors
			// 
			this.panelColors.Location = new System.Drawing.Point(8, 8);
			this.panelColors.Name = "panelColors";
			this.panelColors.Size = new System.Drawing.Size(240, 68);
			this.panelColors.TabIndex = 0;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(172, 84);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			// 
			// SelectChatColorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(256, 116);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.panelColors);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectChatColorForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
