/*
 * Builds a disclaimer panel from up to ten resource strings, swaps in a partner name, and turns
 * simple markup (<br>, {link}, <b>) into layout elements shown in a scrolling LayoutControl. The
 * panel never resizes itself: dragging the separator or frame, closing, or double-clicking raises
 * FrameSizeChanged, and the owner applies the size. The mouse handlers share the moving and lastY
 * drag state, so a left-button press must come before any move produces a delta.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.util.layout;
using NntpApp.controls;
using System.Collections.Generic;

namespace NntpApp.forms {
	public class ZalraDorDisclaimerFrame : UserControl {
		/// <summary>
		/// Static, so every instance reads the same "Disclaimer" resource set.
		/// </summary>
		private static XResource resources = new XResource("Disclaimer");
		/// <summary>
		/// When relative is true, value is a pixel delta from the last mouse position; when false,
		/// value is an absolute size.
		/// </summary>
		public delegate void SizeChangedHandler(bool relative, int value);
		/// <summary>
		/// Stays null until a handler is added, so every raise site checks it first.
		/// </summary>
		private SizeChangedHandler frameSizeChanged;
		/// <summary>
		/// True from a left-button press until a left-button release; lastY holds the screen Y of
		/// the last processed position.
		/// </summary>
		private bool moving = false;
		private int lastY;
		private PanelSeperatorControl panelSeperatorControl;
		private LayoutControl layoutControl;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The accessors are synchronized on the instance, so adds and removes from different
		/// threads do not lose handlers.
		/// </summary>
		public event SizeChangedHandler FrameSizeChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				frameSizeChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				frameSizeChanged -= value;
			}
		}
		
		public ZalraDorDisclaimerFrame() {
			// Must run first, because InitDisclaimerText uses layoutControl and its Font.
			InitializeComponent();
			InitDisclaimerText();

			WinUtil.InitColors(this);

			// Set after InitColors so this separator color is the one that stays.
			this.panelSeperatorControl.BackColor = WinUtil.ColorControl;
		}

		private void InitDisclaimerText() {
			// The list opens with 5 units of vertical space and a margin of 8, then gets each
			// string's elements in key order, and is handed over in one AddElements call.
			List<Element> els = new List<Element>();
			els.Add(new ElVSpace(5));
			els.Add(new ElMargin(8));
			// Reads keys "1" to "10", falling back to "old_n". A key missing in both is skipped.
			for(int n = 1; n <= 10; n++) {
				string str = resources.GetStringNull(n.ToString());
				if (str == null) {
					str = resources.GetStringNull("old_" + n);
					if (str == null)
						continue;
				}
				// The name swap happens before markup parsing, so any markup in the replacement
				// text is parsed as well.
				str = RewriteDisclaimer(str);
				AddWithLineBreaks(els, str);
			}
			layoutControl.AddElements(els);
		}

		/// <summary>
		/// Null passes through. When Partner returns null the text is unchanged; otherwise every
		/// "ZalraDor" is replaced.
		/// </summary>
		private string RewriteDisclaimer(string str) {
			if (str == null)
				return null;
			string purinfo = Partner.Instance.GetRewriteDisclaimer();
			if (purinfo != null)
				str = str.Replace("ZalraDor", purinfo);
			return str;
		}

		/// <summary>
		/// Markup is parsed in this order: &lt;br&gt; first, then {links}, then &lt;b&gt;.
		/// </summary>
		private void AddWithLineBreaks(List<Element> els, string str) {
			String pre, s;
			// Example: "a<br>b" gives the elements for "a", a newline whose text form is a blank
			// line, and then the elements for "b".
			while (Find("<br>", null, ref str, out pre, out s)) {
				AddWithLinks(els, pre);
				ElNewLine eln = new ElNewLine();
				eln.ToTextStr = "\r\n\r\n";
				els.Add(eln);
			}
			AddWithLinks(els, str);
		}

		private void AddWithLinks(List<Element> els, string str) {
			String pre, s;
			// Whitespace on both sides of a link is trimmed because the link's text form already
			// adds a space on each side.
			while (Find("{", "}", ref str, out pre, out s)) {
				// Example: "see {a@b} now" gives text "see", link "a@b", and then "now" once the
				// loop ends.
				AddWithBold(els, pre.TrimEnd(null));
				AddLink(els, s);
				str = str.TrimStart(null);
			}
			AddWithBold(els, str);
		}

		private void AddWithBold(List<Element> els, string str) {
			String pre, s;
			// Link parsing runs before this step, so braces inside a bold span have already become
			// links.
			while (Find("<b>", "</b>", ref str, out pre, out s)) {
				AddPlainText(els, pre);
				els.Add(new ElText(this.layoutControl.Font, s));
			}
			AddPlainText(els, str);
		}

		private void AddPlainText(List<Element> els, string str) {
			// Empty pieces, such as those between adjacent tags, add no element.
			if (str.Length > 0)
				els.Add(new ElText(this.layoutControl.Font, str));
		}

		private void AddLink(List<Element> els, string link) {
			ElLink el = new ElLink(this.layoutControl.Font, link);
			el.Clicked += new ElText.ClickedDlg(elLink_Clicked);
			// The link text is both shown and passed back to elLink_Clicked as text and param.
			el.Param = link;
			el.ToTextStr = " " + link + " ";
			els.Add(el);
		}

		private void elLink_Clicked(string text, object param) {
			// Only link text containing '@' opens a mailto; other links do nothing.
			if (text.IndexOf('@') != -1)
				WinUtil.OpenURL("mailto:" + text);
		}

		/// <summary>
		/// On a match, str is cut to the text after the closing tag. Example:
		/// "a&lt;b&gt;x&lt;/b&gt;c" gives pre "a", found "x", str "c". Without an end tag, str is
		/// cut after the start tag and found stays null. If the end tag is missing, str is left
		/// unchanged and the rest renders as plain text.
		/// </summary>
		private bool Find(string tagStart, string tagEnd, ref string str, out string strPre, out string strFound) {
			strPre = null;
			strFound = null;
			int start = str.IndexOf(tagStart);
			if (start == -1)
				return false;
			if (tagEnd == null) {
				strPre = str.Substring(0, start);
				str = str.Substring(start + tagStart.Length);
				return true;
			}
			// The search for the end tag starts one character past the start tag. With "{}" it
			// finds "}" at index 1, so found is the empty string.
			int end = str.IndexOf(tagEnd, start+1);
			if (end == -1)
				return false;
			strPre = str.Substring(0, start);
			strFound = str.Substring(start+tagStart.Length, end - (start+tagStart.Length));
			str = str.Substring(end+tagEnd.Length);
			return true;
		}

		/// <summary>
		/// Only the designer components container is disposed here; child controls go through
		/// base.Dispose.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.panelSeperatorControl = new NntpApp.controls.PanelSeperatorControl();
			this.layoutControl = new NntpApp.util.layout.LayoutControl();
			this.SuspendLayout();
			// 
			// panelSeperatorControl
			// 
			this.panelSeperatorControl.Cursor = System.Windows.Forms.Cursors.SizeNS;
			this.panelSeperatorControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSeperatorControl.DoPaint = true;
			this.panelSeperatorControl.Location = new System.Drawing.Point(0, 0);
			this.panelSeperatorControl.Name = "panelSeperatorControl";
			this.panelSeperatorControl.Size = new System.Drawing.Size(800, 12);
			this.panelSeperatorControl.TabIndex = 1;
			this.panelSeperatorControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelSeperatorControl_MouseDown);
			this.panelSeperatorControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelSeperatorControl_MouseMove);
			this.panelSeperatorControl.ClickClose += new System.EventHandler(this.panelSeperatorControl_ClickClose);
			this.panelSeperatorControl.MouseLeave += new System.EventHandler(this.panelSeperatorControl_MouseLeave);
			this.panelSeperatorControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelSeperatorControl_MouseUp);
			// 
			// layoutControl
			// 
			this.layoutControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.layoutControl.AutoScroll = true;
			this.layoutControl.AutoScrollMargin = new System.Drawing.Size(5, 5);
			this.layoutControl.AutoScrollMinSize = new System.Drawing.Size(0, 10);
			this.layoutControl.BackColor = System.Drawing.SystemColors.Control;
			this.layoutControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.layoutControl.Location = new System.Drawing.Point(3, 12);
			this.layoutControl.Name = "layoutControl";
			this.layoutControl.Size = new System.Drawing.Size(797, 238);
			this.layoutControl.TabIndex = 2;
			this.layoutControl.DoubleClick += new System.EventHandler(this.layoutControl_DoubleClick);
			// 
			// ZalraDorDisclaimerFrame
			// 
			this.Controls.Add(this.layoutControl);
			this.Controls.Add(this.panelSeperatorControl);
			this.Name = "ZalraDorDisclaimerFrame";
			this.Size = new System.Drawing.Size(800, 250);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ZalraDorDisclaimerFrame_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ZalraDorDisclaimerFrame_MouseMove);
			this.Resize += new System.EventHandler(this.ZalraDorDisclaimerFrame_Resize);
			this.MouseLeave += new System.EventHandler(this.ZalraDorDisclaimerFrame_MouseLeave);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ZalraDorDisclaimerFrame_MouseUp);
			this.ResumeLayout(false);

		}

		private void panelSeperatorControl_ClickClose(object sender, EventArgs e) {
			// The separator's close button collapses the panel through the same path as a
			// double-click.
			ClosePanel();
		}

		private void ClosePanel() {
			// (false, 0) asks listeners for an absolute size of zero.
			if (frameSizeChanged != null)
				frameSizeChanged(false, 0);
		}

		private void ZalraDorDisclaimerFrame_MouseDown(object sender, MouseEventArgs e) {
			_MouseDown(e);
		}

		private void ZalraDorDisclaimerFrame_MouseUp(object sender, MouseEventArgs e) {
			_MouseUp(e);
		}

		private void ZalraDorDisclaimerFrame_MouseMove(object sender, MouseEventArgs e) {
			_MouseMove(e);
		}

		private void ZalraDorDisclaimerFrame_MouseLeave(object sender, EventArgs e) {
			_MouseLeave();
		}

		private void zalraDorDisclaimer1_MouseDown(object sender, MouseEventArgs e) {
			_MouseDown(e);
		}

		private void zalraDorDisclaimer1_MouseLeave(object sender, EventArgs e) {
			_MouseLeave();
		}

		private void panelSeperatorControl_MouseDown(object sender, MouseEventArgs e) {
			_MouseDown(e);
		}

		private void panelSeperatorControl_MouseLeave(object sender, EventArgs e) {
			_MouseLeave();
		}

		private void panelSeperatorControl_MouseUp(object sender, MouseEventArgs e) {
			_MouseUp(e);
		}

		private void panelSeperatorControl_MouseMove(object sender, MouseEventArgs e) {
			_MouseMove(e);
		}

		private void zalraDorDisclaimer1_MouseMove(object sender, MouseEventArgs e) {
			_MouseMove(e);
		}

		private void zalraDorDisclaimer1_MouseUp(object sender, MouseEventArgs e) {
			_MouseUp(e);
		}

		private void _MouseDown(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				// A second left press while dragging does not reset lastY.
				if (!moving) {
					moving = true;
					lastY = MousePosition.Y;
				}
			} else {
				// Any button other than the left one closes the panel.
				ClosePanel();
			}
		}

		private void _MouseUp(MouseEventArgs e) {
			// A release of any other button leaves the drag running.
			if (e.Button == MouseButtons.Left && moving) {
				moving = false;
			}
		}

		private void _MouseLeave() {
		}

		private void _MouseEnter() {
		}

		private void _MouseMove(MouseEventArgs e) {
			if (moving) {
				// Screen coordinates are used so the delta does not shift while the panel resizes
				// under the cursor. Dragging up 5 px sends +5.
				int y = MousePosition.Y;
				int diff = (lastY - y);
				lastY = y;
				if (frameSizeChanged != null)
					frameSizeChanged(true, diff);
			}
		}

		private void ZalraDorDisclaimerFrame_Resize(object sender, EventArgs e) {
			// The separator stops painting once the panel is under 15 px tall.
			panelSeperatorControl.DoPaint = Height >= 15;
		}

		private void zalraDorDisclaimer1_DoubleClick(object sender, EventArgs e) {
			ClosePanel();
		}

		private void layoutControl_DoubleClick(object sender, EventArgs e) {
			// A double-click anywhere on the disclaimer text closes the panel.
			ClosePanel();
		}
	}
}
