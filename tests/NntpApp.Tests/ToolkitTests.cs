/*
 * Drives the table, toolbar, image and text-layout controls by calling their protected mouse, key,
 * paint and hover handlers directly through small subclasses, then checks what each control
 * reports. The table tests share the four-row fixture from NewTable, and their click coordinates
 * are worked out from its geometry. Column widths go through the shared AppConfig instance under a
 * key built from the name passed to LoadConfig, so a second table can read what the first one
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NntpApp;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.util;
using NntpApp.util.layout;
using Xunit;

/// <summary>
/// The WinForms toolkit under Xvfb: the controls are driven through their own mouse, key and
/// paint handlers, as the window system would call them.
/// </summary>
public class ToolkitTests
{
	class TestTable : TableString
	{
		/// <summary>
		/// Builds a left-button, single-click event at (x, y) and passes it to the protected down
		/// or up handler.
		/// </summary>
		public void Mouse(int x, int y, bool down)
		{
			var e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			if (down) OnMouseDown(e); else OnMouseUp(e);
		}
		public void Press(int x, int y) { Mouse(x, y, true); Mouse(x, y, false); }
		/// <summary>
		/// Reports the left button as held during the move, which matches a drag that follows
		/// Mouse(x, y, true).
		/// </summary>
		public void Drag(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
		public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
		public void Type(char ch) { OnKeyPress(new KeyPressEventArgs(ch)); }
		public void Hover(bool over) { if (over) OnMouseEnter(EventArgs.Empty); else OnMouseLeave(EventArgs.Empty); }
	}

	static TestTable NewTable() { Table<string>.Column name; return NewTable(out name); }

	/// <summary>
	/// Every click below relies on this geometry: rows start at y = 18 and are 16 high, and "name"
	/// covers x 0 to 120 with "length" starting at 120. The items start out unsorted, so the first
	/// header click changes their order.
	/// </summary>
	static TestTable NewTable(out Table<string>.Column name)
	{
		var table = new TestTable { Size = new Size(300, 200), HeaderHeight = 18, ItemHeight = 16, SelectionMode = SelectionMode.MultiExtended };
		name = table.AddColumn("name", "Name", 120);
		name.AddText(s => s);
		table.AddColumn("length", "Length", 60).AddText(s => s.Length.ToString());
		table.Items = new List<string> { "delta", "alpha", "charlie", "bravo" };
		return table;
	}

	[Fact]
	public void TableSortsByHeaderClickSelectsAndSearches()
	{
		var table = NewTable();
		string sorted = null;
		bool sortedDown = true;
		// The handler sorts ascending in place and reverses the list for a descending sort, so the
		// order the test checks follows directly from the flag the table passes.
		table.Sort += (list, column, down) => { sorted = column; sortedDown = down; list.Sort(); if (down) list.Reverse(); };
		List<string> reported = null;
		table.SelectionChanged += selection => reported = selection;
		table.Search += (item, text) => item.StartsWith(text);

		// (10, 5) is inside the 18-pixel header over the name column. The first click asks for
		// ascending order and the second for descending.
		table.Press(10, 5);
		Assert.Equal("name", sorted);
		Assert.False(sortedDown);
		Assert.Equal(new[] { "alpha", "bravo", "charlie", "delta" }, table.Items);
		table.Press(10, 5);
		Assert.True(sortedDown);
		Assert.Equal("delta", table.Items[0]);

		// After the descending sort the list is delta, charlie, bravo, alpha. y = 42 falls in
		// 34..50, which is the second row and holds charlie. Shift+Down then extends the selection
		// to bravo.
		table.Press(10, 18 + 16 + 8);                 // second row
		Assert.Equal(new[] { "charlie" }, reported);
		table.Key(Keys.Down | Keys.Shift);
		Assert.Equal(new[] { "charlie", "bravo" }, reported);
		Assert.Equal(reported, table.GetSelectedItems());

		// Typing runs the Search handler. Only alpha starts with 'a', and that match replaces the
		// two-row selection.
		table.Type('a');
		Assert.Equal(new[] { "alpha" }, reported);
		Assert.Equal("alpha", table.GetSelectedItem());
		table.Press(200, 5);                          // a click on another header sorts by it
		Assert.Equal("length", sorted);
	}

	[Fact]
	public void TableKeepsColumnWidthsInConfig()
	{
		var table = NewTable();
		table.LoadConfig("ToolkitTests");
		// x = 120 is the right edge of the 120-wide name column. Releasing the drag at 150 stores
		// both widths under "Table." followed by the LoadConfig name.
		table.Mouse(120, 5, true);                    // drag the right edge of "name" to 150
		table.Drag(150, 5);
		table.Mouse(150, 5, false);
		Assert.Equal("name=150,length=60", AppConfig.Instance.GetString("Table.ToolkitTests", ""));

		Table<string>.Column name;
		// A fresh table that loads the same name gets the saved width, so the value outlives the
		// control that wrote it.
		NewTable(out name).LoadConfig("ToolkitTests");
		Assert.Equal(150, name.Width);
	}

	[Fact]
	public void TableUnderTheMouseScrollsWithTheWheelSentToTheFocus()
	{
		var table = NewTable();
		var rows = new List<string>();
		for (int i = 0; i < 50; i++) rows.Add("row" + i);
		table.Items = rows;
		List<string> reported = null;
		table.SelectionChanged += selection => reported = selection;

		// Mono addresses the wheel to the focused window (none here), not to the table under the mouse.
		table.Hover(true);
		// 0x20A is the Win32 mouse-wheel message, and -120 in the high word of wParam is one
		// notch. The filter only claims it while the table is hovered.
		Message wheel = Message.Create(IntPtr.Zero, 0x20A, (IntPtr)(-120 << 16), IntPtr.Zero);
		Assert.True(Application.FilterMessage(ref wheel));
		table.Hover(false);
		Assert.False(Application.FilterMessage(ref wheel));
		// y = 26 is the middle of the first visible row. Finding row3 there means the one claimed
		// notch scrolled by three rows.
		table.Press(10, 18 + 8);                      // the top row is now the fourth
		Assert.Equal(new[] { "row3" }, reported);
	}

	class TestToolbar : XToolbar
	{
		public void PaintTo(Graphics g) { OnPaint(new PaintEventArgs(g, ClientRectangle)); }
		public void Press(Point p)
		{
			OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
			OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
		}
	}

	[Fact]
	public void DefaultToolbarRaisesItemClicks()
	{
		var toolbar = new TestToolbar { Size = new Size(400, 40) };
		var clicked = new List<string>();
		XToolbarItem open = toolbar.AddItem("Open", Images.Documents, (s, e) => clicked.Add("open"));
		XToolbarItem off = toolbar.AddItem("Off", Images.Delete, (s, e) => clicked.Add("off"));
		off.Enabled = false;
		XToolbarItem copy = toolbar.AddItem("Copy", Images.Copy, (s, e) => clicked.Add("copy"));
		// InitDefaultToolbar sets the background image. Painting into an off-screen bitmap then
		// runs OnPaint without a shown window.
		GraphicsUtil.InitDefaultToolbar(toolbar);
		Assert.NotNull(toolbar.BackgroundImage);
		using (var bitmap = new Bitmap(400, 40))
		using (var g = Graphics.FromImage(bitmap))
			toolbar.PaintTo(g);

		Thread.Sleep(350);                            // clicks within 0.3 s of the last are dropped
		toolbar.Press(Center(open.Bounds));
		Thread.Sleep(350);
		// The disabled item is clicked as well, but "off" never reaches the list.
		toolbar.Press(Center(off.Bounds));
		Thread.Sleep(350);
		toolbar.Press(Center(copy.Bounds));
		Assert.Equal(new[] { "open", "copy" }, clicked);
	}

	/// <summary>
	/// Integer midpoint: for example, Left 10 and Width 31 give X = 10 + 15 = 25.
	/// </summary>
	static Point Center(Rectangle r) { return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2); }

	[Fact]
	public void MissingImagesArePlaceholdersOfTheirSize()
	{
		Assert.Equal(new Size(32, 32), Images.Warning_32x32.Image.Size);
		Assert.Equal(new Size(24, 24), Images.ArrowLeftGreen24.Image.Size);
		Assert.Equal(new Size(16, 16), Images.Search.Image.Size);
		// XImage values index Images' table in its order; flags add an overlay to the base image.
		Assert.Same(Images.Search.Image, Images.Get(XImage.Search));
		Assert.Same(Images.RatingGood.Image, Images.Get(XImage.RatingGood));
		// A base image combined with a flag gives a separate 16x16 image, not the Folder image
		// itself.
		Image folderDone = Images.Get(XImage.Folder | XImage.FlagDownloaded);
		Assert.Equal(new Size(16, 16), folderDone.Size);
		Assert.NotSame(Images.Folder.Image, folderDone);
	}

	class TestLayout : LayoutControl
	{
		public void Mouse(int x, int y)
		{
			var e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			// The move without a button comes before the press, so the element under the pointer
			// is known when the click arrives.
			OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
			OnMouseDown(e);
			OnMouseUp(e);
		}
	}

	[Fact]
	public void LayoutOfTextAndLinksMeasuresAndHitTests()
	{
		var layout = new TestLayout { Size = new Size(120, 300), Font = new Font(FontFamily.GenericSansSerif, 9) };
		int line = layout.Font.Height;
		var link = new ElLink(layout.Font, "link") { Param = 7 };
		object clicked = null;
		link.Clicked += (text, param) => clicked = text + param;
		layout.AddElements(new List<Element> {
			new ElText(layout.Font, "one two three four five six seven eight"),
			new ElNewLine(), link, new ElVSpace(10) });

		// The content height is the text rows, plus one row for the link, plus the 10-pixel space.
		// For example, with 15-pixel lines a height of 70 gives 60 / 15 - 1 = 3 text rows.
		int textLines = (layout.AutoScrollMinSize.Height - 10) / line - 1;
		Assert.True(textLines >= 2, "the long text wraps at the control's width");
		Assert.Equal(0, (layout.AutoScrollMinSize.Height - 10) % line);

		// This y is the middle of the link's row.
		layout.Mouse(60, textLines * line + line / 2);    // right of the link: no hit
		Assert.Null(clicked);
		layout.Mouse(2, textLines * line + line / 2);
		Assert.Same(link, layout.GetMouseOverElement());
		Assert.Equal("link7", clicked);

		// Ctrl+A selects every element. The wrapped text comes back as one line, and ElNewLine
		// becomes \r\n.
		layout.LayoutControl_KeyDown(layout, new KeyEventArgs(Keys.Control | Keys.A));
		Assert.Equal("one two three four five six seven eight\r\nlink", layout.GetSelectedText());
	}
}
