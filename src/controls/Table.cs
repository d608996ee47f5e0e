/*
 * Keeps items, columns and a selection set, and paints only the rows from topIndex that fit under
 * the header. Each cell is laid out as its column's images followed by its texts. Mouse and key
 * handlers select through SelectByUser, which updates the selection, anchor and focus, scrolls the
 * row into view and raises SelectionChanged; the public Set* methods change the same state
 * silently. The scroll position lives in topIndex, which UpdateScrollBar clamps and mirrors into
 * the scroll bar whenever items, size or topIndex change. Column order and widths persist in
 * AppConfig once LoadConfig has given a key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.controls
{
	/// <summary>
	/// Owner-drawn list of items of type T under a header of columns. A column shows images and
	/// texts that its delegates take from the item. Clicking a header raises Sort, and the handler
	/// sorts Items itself; the table repaints after it. Selection changes made by the user raise
	/// SelectionChanged, those made through the Set* methods do not.
	/// </summary>
	public class Table<T> : UserControl, IMessageFilter
	{
		public delegate string GetText(T item);
		public delegate XTextStyle GetTextStyle(T item);
		public delegate Image GetImage(T item);
		public delegate void ClickItemHandler(T item, int index, string column);
		public delegate void ClickHeaderHandler(string column);
		public delegate void SelectionChangedHandler(List<T> selection);
		public delegate void SortEventHandler(List<T> list, string column, bool down);
		public delegate bool SearchHandler(T item, string text);
		public delegate void DragDropItemsHandler(List<T> items);

		/// <summary>
		/// Cell style returned by column delegates; Progress draws a bar behind the text.
		/// </summary>
		public class TextStyle : XTextStyle
		{
		}

		/// <summary>
		/// An image of a column, at the left of its texts. Clicked and DoubleClicked, where set,
		/// take clicks on the image in place of ClickItem and DoubleClickItem.
		/// </summary>
		public class ImageElement
		{
			/// <summary>
			/// Width of the slot the image is centred in; the images of a column sit side by side
			/// in these slots.
			/// </summary>
			internal GetImage getImage;
			internal int width;
			public ClickItemHandler Clicked;
			public ClickItemHandler DoubleClicked;
		}

		public class Column
		{
			public string Name;
			public string Caption;
			public int Width;
			/// <summary>Largest width the user can drag the column to; 0 for no limit.</summary>
			public int MaxWidth;
			public bool CanMove = true;
			public bool CanResize = true;
			public bool CanSort = true;
			public bool ShowSortArrow = true;

			internal List<ImageElement> images = new List<ImageElement>();
			/// <summary>
			/// Holds GetText and GetTextStyle delegates in the order they were added; PaintCell
			/// tells them apart by type.
			/// </summary>
			internal List<Delegate> texts = new List<Delegate>();

			public void AddText(GetText getText)
			{
				texts.Add(getText);
			}

			public void AddTextStyle(GetTextStyle getTextStyle)
			{
				texts.Add(getTextStyle);
			}

			public ImageElement AddImage(GetImage getImage, int width)
			{
				ImageElement image = new ImageElement();
				image.getImage = getImage;
				image.width = width;
				images.Add(image);
				return image;
			}
		}

		public event SelectionChangedHandler SelectionChanged;
		public event ClickItemHandler ClickItem;
		public event ClickItemHandler DoubleClickItem;
		public event ClickHeaderHandler ClickHeader;
		public event SortEventHandler Sort;
		public event SearchHandler Search;
		public event DragDropItemsHandler DragDropItems;

		private const int ResizeMargin = 4;
		/// <summary>
		/// Keys typed further apart than this start a new type-ahead search.
		/// </summary>
		private const int SearchResetMillis = 1000;

		private List<T> items = new List<T>();
		private List<Column> columns = new List<Column>();
		private HashSet<T> selection = new HashSet<T>();
		/// <summary>
		/// Row that has the keyboard focus, or -1 for none.
		/// </summary>
		private int focusIndex = -1;
		/// <summary>
		/// Fixed end of a shift range; shift-selection leaves it where it is.
		/// </summary>
		private int anchorIndex = -1;
		/// <summary>
		/// First row painted below the header; UpdateScrollBar keeps it in range.
		/// </summary>
		private int topIndex = 0;
		private VScrollBar scrollBar;

		private string sortColumn;
		private bool sortDown;
		private string configKey;

		private int headerHeight = 18;
		private int itemHeight = 16;
		private bool scrollBarAlwaysVisible;
		private SelectionMode selectionMode = SelectionMode.One;

		// Mouse state: a header press, a column resize, or a row press that may become a drag.
		private Column pressedHeader;
		private Column resizeColumn;
		private int resizeStartX, resizeStartWidth;
		private Point pressPoint;
		private int pressIndex = -1;
		/// <summary>
		/// Set when a left press on a row that is part of a multiple selection leaves that
		/// selection in place for a possible drag. OnMouseUp then selects the row alone.
		/// </summary>
		private bool pressDeferSelect;

		private StringBuilder searchText = new StringBuilder();
		private DateTime lastSearchKey = DateTime.MinValue;

		public bool CanChangeSelection = true;
		/// <summary>A click on a row moves the keyboard focus to the table.</summary>
		public bool CaptureFocus = true;
		/// <summary>Where set, typed characters go to this text field.</summary>
		public TextControlAdapter RedirectInputToTextbox;

		public Table()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			scrollBar = new VScrollBar();
			scrollBar.Dock = DockStyle.Right;
			scrollBar.Visible = false;
			// Scroll bar moves write straight into topIndex. Setting Value in UpdateScrollBar also
			// comes back through here.
			scrollBar.ValueChanged += delegate
			{
				topIndex = scrollBar.Value;
				Invalidate();
			};
			Controls.Add(scrollBar);
			BackColor = SystemColors.Window;
		}

		#region Properties

		public List<T> Items
		{
			get { return items; }
			set
			{
				// Null becomes an empty list. The list is kept by reference, so a Sort handler
				// that sorts it in place reorders the table. Unlike ReplaceItems, the setter
				// leaves the selection and focus as they are.
				items = value != null ? value : new List<T>();
				UpdateScrollBar();
				Invalidate();
			}
		}

		public int HeaderHeight
		{
			get { return headerHeight; }
			set { headerHeight = value; Invalidate(); }
		}

		public int ItemHeight
		{
			get { return itemHeight; }
			// At least 1, since the row arithmetic divides by it.
			set { itemHeight = Math.Max(1, value); Invalidate(); }
		}

		public bool ScrollBarAlwaysVisible
		{
			get { return scrollBarAlwaysVisible; }
			set { scrollBarAlwaysVisible = value; UpdateScrollBar(); }
		}

		public SelectionMode SelectionMode
		{
			get { return selectionMode; }
			set { selectionMode = value; }
		}

		private bool IsMultiSelect
		{
			get { return selectionMode == SelectionMode.MultiExtended || selectionMode == SelectionMode.MultiSimple; }
		}

		#endregion

		#region Columns

		public Column AddColumn(string name, string caption, int width)
		{
			Column column = new Column();
			column.Name = name;
			column.Caption = caption;
			column.Width = width;
			columns.Add(column);
			Invalidate();
			return column;
		}

		/// <summary>
		/// Inserts the column before the one named beforeName (at the end if there is none);
		/// a column already shown stays where it is.
		/// </summary>
		public void InsertColumn(string beforeName, Column column)
		{
			if (columns.Contains(column))
				return;
			// FindIndex gives -1 for an unknown name, and the column is then appended.
			int index = columns.FindIndex(c => c.Name == beforeName);
			columns.Insert(index >= 0 ? index : columns.Count, column);
			Invalidate();
		}

		public void RemoveColumn(Column column)
		{
			if (columns.Remove(column))
				Invalidate();
		}

		/// <summary>
		/// Captions from the resources "&lt;prefix&gt;&lt;column name&gt;" (prefix "col_"), where
		/// they exist.
		/// </summary>
		public void Localize(XResource resources)
		{
			Localize(resources, "col_");
		}

		public void Localize(XResource resources, string prefix)
		{
			foreach (Column c in columns)
			{
				// Columns without a name keep their caption; for the others, the existing caption
				// is the fallback when the resource is missing.
				if (StringUtil.IsNotEmpty(c.Name))
					c.Caption = resources.Get(prefix + c.Name, c.Caption);
			}
			Invalidate();
		}

		/// <summary>
		/// Restores the column order and widths saved under this key, and saves them there
		/// whenever the user changes them.
		/// </summary>
		public void LoadConfig(string key)
		{
			// The saved value has the form "name=width,name=width", as written by SaveConfig. An
			// empty value splits into one empty entry, which fails the parse and is skipped.
			configKey = "Table." + key;
			string value = AppConfig.Instance.GetString(configKey, "");
			int pos = 0;
			foreach (string entry in value.Split(','))
			{
				string[] nameWidth = entry.Split('=');
				int width;
				if (nameWidth.Length != 2 || !int.TryParse(nameWidth[1], out width))
					continue;
				// Unknown names and malformed entries are skipped, so a stale setting leaves the
				// remaining columns as they were.
				Column column = columns.Find(c => c.Name == nameWidth[0]);
				if (column == null)
					continue;
				// The width is clamped to at least ResizeMargin, which is 4.
				if (column.CanResize)
					column.Width = Math.Max(ResizeMargin, width);
				// pos is where the next listed column belongs. Example: with columns a, b, c and a
				// saved "b=50,a=80", b moves to 0, giving b, a, c with pos 1. Then a is already at
				// 1, stays there, and pos becomes 2. Column c, not listed, stays at the end. A
				// column that cannot move stays put, but pos jumps past it, so later listed
				// columns follow it.
				if (column.CanMove && columns.IndexOf(column) >= pos)
				{
					columns.Remove(column);
					columns.Insert(pos, column);
				}
				pos = columns.IndexOf(column) + 1;
			}
			Invalidate();
		}

		/// <summary>
		/// Does nothing until LoadConfig has set a key. It runs after each user resize or column
		/// move and saves the configuration at once.
		/// </summary>
		private void SaveConfig()
		{
			if (configKey == null)
				return;
			StringBuilder sb = new StringBuilder();
			foreach (Column c in columns)
			{
				if (sb.Length > 0)
					sb.Append(',');
				sb.Append(c.Name).Append('=').Append(c.Width);
			}
			AppConfig.Instance.Set(configKey, sb.ToString());
			AppConfig.Instance.Save();
		}

		public void SetSort(string column, bool down)
		{
			sortColumn = column;
			sortDown = down;
			Invalidate();
		}

		public void SetNoSort()
		{
			SetSort(null, false);
		}

		#endregion

		#region Items and selection

		/// <summary>
		/// Call after changing Items in place: drops selected items that are gone and repaints.
		/// </summary>
		public void ItemsUpdated()
		{
			// Drops selected items that are no longer in the list. The focus is pulled back to the
			// last row, or to -1 when the list is empty.
			selection.IntersectWith(items);
			if (focusIndex >= items.Count)
				focusIndex = items.Count - 1;
			UpdateScrollBar();
			Invalidate();
		}

		/// <summary>
		/// Shows a new list from its top, with nothing selected.
		/// </summary>
		public void ReplaceItems(List<T> list)
		{
			selection.Clear();
			// Focus and anchor are reset before the Items setter runs, so old indexes cannot point
			// into the new list.
			focusIndex = anchorIndex = -1;
			topIndex = 0;
			Items = list;
		}

		public void Clear()
		{
			ReplaceItems(new List<T>());
		}

		public override void Refresh()
		{
			UpdateScrollBar();
			base.Refresh();
		}

		public T GetFocusItem()
		{
			// Returns default(T) when there is no focus or the index is out of range.
			return focusIndex >= 0 && focusIndex < items.Count ? items[focusIndex] : default(T);
		}

		/// <summary>
		/// The selected items in list order.
		/// </summary>
		public List<T> GetSelectedItems()
		{
			List<T> result = new List<T>();
			if (selection.Count > 0)
			{
				foreach (T item in items)
				{
					if (selection.Contains(item))
						result.Add(item);
				}
			}
			return result;
		}

		/// <summary>
		/// The focused item if it is selected, else the first selected one.
		/// </summary>
		public T GetSelectedItem()
		{
			T focus = GetFocusItem();
			// When several items are selected, the focused one is returned in preference to list
			// order.
			if (focus != null && selection.Contains(focus))
				return focus;
			List<T> selected = GetSelectedItems();
			return selected.Count > 0 ? selected[0] : default(T);
		}

		public void SetNoSelection()
		{
			selection.Clear();
			Invalidate();
		}

		public void SetNoFocus()
		{
			focusIndex = anchorIndex = -1;
			Invalidate();
		}

		public void SetFocusIndex(int index)
		{
			// Also resets the anchor, so a later shift-selection spans from this row; an
			// out-of-range index clears the focus.
			focusIndex = anchorIndex = index >= 0 && index < items.Count ? index : -1;
			Invalidate();
		}

		/// <summary>
		/// Selects and focuses the item at index and scrolls it into view; -1 selects nothing.
		/// </summary>
		public void SetSelectedIndex(int index)
		{
			// Raises no SelectionChanged, unlike selection by the user.
			selection.Clear();
			SetFocusIndex(index);
			if (focusIndex >= 0)
			{
				selection.Add(items[focusIndex]);
				ScrollTo(focusIndex);
			}
		}

		public void SetSelectedItem(T item)
		{
			SetSelectedIndex(items.IndexOf(item));
		}

		public void SetSelection(List<T> list)
		{
			selection.Clear();
			foreach (T item in list)
			{
				// Items not in the list are ignored. Focus and anchor stay unchanged, and no event
				// is raised.
				if (items.Contains(item))
					selection.Add(item);
			}
			Invalidate();
		}

		public void SelectAll()
		{
			// Only the multi-select modes select everything. No event is raised here, unlike
			// Ctrl+A in OnKeyDown.
			if (!IsMultiSelect)
				return;
			selection.UnionWith(items);
			Invalidate();
		}

		private void RaiseSelectionChanged()
		{
			Invalidate();
			if (SelectionChanged != null)
				SelectionChanged(GetSelectedItems());
		}

		/// <summary>
		/// User selection of the item at index: alone, toggled (ctrl) or as a range (shift).
		/// </summary>
		private void SelectByUser(int index, bool ctrl, bool shift)
		{
			if (index < 0 || index >= items.Count)
				return;
			// When selection is locked or switched off, only the focus moves: there is no scroll
			// and no event.
			if (!CanChangeSelection || selectionMode == SelectionMode.None)
			{
				focusIndex = index;
				Invalidate();
				return;
			}
			T item = items[index];
			// Shift extends from a valid anchor, replacing the selection unless ctrl is also held.
			// The anchor stays put, so further shift clicks pivot on the same row. Example: with
			// anchor 2, a shift-click on 5 selects rows 2 to 5; a shift-click on 0 then selects
			// rows 0 to 2.
			if (shift && selectionMode == SelectionMode.MultiExtended && anchorIndex >= 0 && anchorIndex < items.Count)
			{
				if (!ctrl)
					selection.Clear();
				for (int i = Math.Min(anchorIndex, index); i <= Math.Max(anchorIndex, index); i++)
					selection.Add(items[i]);
			}
			else if ((ctrl && IsMultiSelect) || selectionMode == SelectionMode.MultiSimple)
			{
				// Ctrl in a multi mode, or any click in MultiSimple, toggles the row and makes it
				// the new anchor.
				if (!selection.Remove(item))
					selection.Add(item);
				anchorIndex = index;
			}
			else
			{
				// Otherwise the row alone is selected and becomes the anchor.
				selection.Clear();
				selection.Add(item);
				anchorIndex = index;
			}
			focusIndex = index;
			ScrollTo(index);
			// Raised even when the selection did not change, such as a plain click on the only
			// selected row.
			RaiseSelectionChanged();
		}

		#endregion

		#region Scrolling

		private int VisibleRows
		{
			// Number of whole rows that fit under the header, at least 1. Example: client height
			// 178, header 18 and row height 16 give 10 rows.
			get { return Math.Max(1, (ClientSize.Height - headerHeight) / itemHeight); }
		}

		private void UpdateScrollBar()
		{
			int rows = VisibleRows;
			bool needed = items.Count > rows;
			// Clamps topIndex so the last page is full. Example: 25 items and 10 visible rows
			// allow tops from 0 to 15.
			topIndex = Math.Max(0, Math.Min(topIndex, items.Count - rows));
			scrollBar.Visible = needed || scrollBarAlwaysVisible;
			// The bar is shown but disabled when ScrollBarAlwaysVisible is set and every row fits.
			scrollBar.Enabled = needed;
			scrollBar.Top = headerHeight;
			// With Maximum at Count - 1 and LargeChange at the row count, the highest value the
			// user can scroll to is Count - rows, which matches the clamp on topIndex.
			scrollBar.Maximum = Math.Max(0, items.Count - 1);
			scrollBar.LargeChange = rows;
			scrollBar.SmallChange = 1;
			// Setting a different Value raises ValueChanged, which writes the same topIndex back.
			scrollBar.Value = Math.Min(topIndex, scrollBar.Maximum);
		}

		/// <summary>
		/// Scrolls as little as needed to show the row at index.
		/// </summary>
		public void ScrollTo(int index)
		{
			int rows = VisibleRows;
			// A row above the view becomes the top row, and a row below the view becomes the
			// bottom row. Example: with 10 visible rows, top 0 and index 12, the top becomes 3.
			if (index < topIndex)
				topIndex = Math.Max(0, index);
			else if (index >= topIndex + rows)
				topIndex = index - rows + 1;
			UpdateScrollBar();
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScrollBar();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// One wheel notch of 120 moves three rows, towards the end for a negative delta.
			// Because of integer division, a delta under 120 moves nothing. UpdateScrollBar then
			// clamps the result.
			topIndex -= e.Delta / 120 * 3;
			UpdateScrollBar();
			Invalidate();
		}

		// Mono sends the wheel to the focused control; while the mouse is over the table, the table
		// takes it, as Windows sends it to the control under the mouse.
		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			// Removing first keeps the filter from being registered twice when enter fires again.
			Application.RemoveMessageFilter(this);
			Application.AddMessageFilter(this);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			Application.RemoveMessageFilter(this);
		}

		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			// 0x20A is the Windows WM_MOUSEWHEEL message. Wheel messages already addressed to the
			// table pass on untouched, so it does not scroll twice.
			if (m.Msg != 0x20A || IsDisposed || !Visible || m.HWnd == Handle)
				return false;
			// The wheel delta is the signed high word of WParam; the cast to short keeps a
			// negative delta negative.
			OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, (short)((long)m.WParam >> 16)));
			// Returning true swallows the message, so the focused control does not scroll as well.
			return true;
		}

		#endregion

		#region Hit testing

		private int ContentWidth
		{
			// Width left for the columns beside a visible scroll bar.
			get { return ClientSize.Width - (scrollBar.Visible ? scrollBar.Width : 0); }
		}

		/// <summary>
		/// The column's left edge and width; the last column reaches the right edge.
		/// </summary>
		private Rectangle GetColumnBounds(int columnIndex)
		{
			int x = 0;
			for (int i = 0; i < columnIndex; i++)
				x += columns[i].Width;
			// Only the last column is stretched. Example: widths 100 and 50 with ContentWidth 300
			// give the second column 200 pixels. When the content is narrower, the last column
			// keeps its own width.
			int width = columnIndex == columns.Count - 1 ? Math.Max(columns[columnIndex].Width, ContentWidth - x) : columns[columnIndex].Width;
			return new Rectangle(x, 0, width, ClientSize.Height);
		}

		private int GetColumnIndexAt(int x)
		{
			for (int i = 0; i < columns.Count; i++)
			{
				Rectangle r = GetColumnBounds(i);
				if (x >= r.Left && x < r.Right)
					return i;
			}
			return -1;
		}

		private int GetRowAt(int y)
		{
			if (y < headerHeight)
				return -1;
			// Example: header 18, row height 16, topIndex 10 and y 50 give row 12. A y below the
			// last item gives -1.
			int index = topIndex + (y - headerHeight) / itemHeight;
			return index < items.Count ? index : -1;
		}

		/// <summary>
		/// The column whose right edge is within reach of x, for resizing.
		/// </summary>
		private Column GetResizeColumnAt(int x)
		{
			for (int i = 0; i < columns.Count; i++)
			{
				Rectangle r = GetColumnBounds(i);
				// Tests against the column's stored width, not its stretched one, so the last
				// column's grip sits at its stored width. A point within 4 pixels on either side
				// of the edge counts.
				if (Math.Abs(x - (r.Left + columns[i].Width)) <= ResizeMargin && columns[i].CanResize)
					return columns[i];
			}
			return null;
		}

		private ImageElement GetImageAt(Column column, int columnLeft, int x)
		{
			int left = columnLeft;
			foreach (ImageElement image in column.images)
			{
				if (x >= left && x < left + image.width)
					return image;
				left += image.width;
			}
			return null;
		}

		#endregion

		#region Mouse

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Y < headerHeight)
			{
				if (e.Button != MouseButtons.Left)
					return;
				// A press near a column edge starts a resize, which takes priority over a header
				// click.
				resizeColumn = GetResizeColumnAt(e.X);
				if (resizeColumn != null)
				{
					resizeStartX = e.X;
					resizeStartWidth = resizeColumn.Width;
					return;
				}
				int c = GetColumnIndexAt(e.X);
				pressedHeader = c >= 0 ? columns[c] : null;
				return;
			}

			if (CaptureFocus)
				Focus();
			int index = GetRowAt(e.Y);
			pressIndex = index;
			pressPoint = e.Location;
			pressDeferSelect = false;
			if (index < 0)
				return;
			bool ctrl = (ModifierKeys & Keys.Control) != 0;
			bool shift = (ModifierKeys & Keys.Shift) != 0;
			if (e.Button == MouseButtons.Right)
			{
				// A right press on a selected row keeps the whole selection; a right press on an
				// unselected row selects that row alone.
				if (!selection.Contains(items[index]))
					SelectByUser(index, false, false);
			}
			else if (e.Button == MouseButtons.Left)
			{
				// A press on a selected row of several keeps the selection, so it can be dragged;
				// it selects the row alone on release.
				if (!ctrl && !shift && selection.Contains(items[index]) && selection.Count > 1)
				{
					pressDeferSelect = true;
					focusIndex = index;
					Invalidate();
				}
				else
				{
					SelectByUser(index, ctrl, shift);
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (resizeColumn != null)
			{
				// The width follows the mouse from where the drag began, at least ResizeMargin and
				// at most MaxWidth when that is set. Example: a start width of 80 dragged 30
				// pixels left gives 50.
				int width = Math.Max(ResizeMargin, resizeStartWidth + e.X - resizeStartX);
				if (resizeColumn.MaxWidth > 0)
					width = Math.Min(width, resizeColumn.MaxWidth);
				resizeColumn.Width = width;
				Invalidate();
				return;
			}
			if (e.Button == MouseButtons.None)
			{
				// With no button held, the split cursor shows over a column edge in the header.
				Cursor = e.Y < headerHeight && GetResizeColumnAt(e.X) != null ? Cursors.VSplit : Cursors.Default;
				return;
			}
			// A drag starts only when DragDropItems has a handler and the mouse has moved past the
			// system drag size.
			if (e.Button == MouseButtons.Left && pressIndex >= 0 && DragDropItems != null)
			{
				Size drag = SystemInformation.DragSize;
				if (Math.Abs(e.X - pressPoint.X) > drag.Width || Math.Abs(e.Y - pressPoint.Y) > drag.Height)
				{
					// Clearing pressIndex makes the drag fire only once per press and cancels the
					// deferred single selection.
					pressIndex = -1;
					pressDeferSelect = false;
					List<T> dragged = GetSelectedItems();
					if (dragged.Count > 0)
						DragDropItems(dragged);
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (resizeColumn != null)
			{
				resizeColumn = null;
				// Widths are saved once, at the end of a resize, not on every mouse move.
				SaveConfig();
				return;
			}
			if (pressedHeader != null)
			{
				Column pressed = pressedHeader;
				pressedHeader = null;
				int target = GetColumnIndexAt(e.X);
				// Released on the same header, the press counts as a click. Released over another
				// column, at any height, with both columns movable, the pressed column takes that
				// column's index.
				if (e.Y >= 0 && e.Y < headerHeight && target >= 0 && columns[target] == pressed)
					HeaderClicked(pressed);
				else if (target >= 0 && pressed.CanMove && columns[target].CanMove)
					MoveColumn(pressed, target);
				return;
			}
			if (pressDeferSelect && e.Button == MouseButtons.Left)
			{
				pressDeferSelect = false;
				// The deferred selection applies only when the button is released on the same row.
				if (GetRowAt(e.Y) == pressIndex)
					SelectByUser(pressIndex, false, false);
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (e.Button == MouseButtons.Left)
				RaiseItemClick(e, false);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (e.Button == MouseButtons.Left)
				RaiseItemClick(e, true);
		}

		private void RaiseItemClick(MouseEventArgs e, bool doubleClick)
		{
			int index = GetRowAt(e.Y);
			int c = GetColumnIndexAt(e.X);
			if (index < 0 || c < 0)
				return;
			Column column = columns[c];
			T item = items[index];
			ImageElement image = GetImageAt(column, GetColumnBounds(c).Left, e.X);
			// A click on an image that has its own handler goes to that handler instead of the
			// table's ClickItem or DoubleClickItem.
			ClickItemHandler handler = image == null ? null : doubleClick ? image.DoubleClicked : image.Clicked;
			if (handler == null)
				handler = doubleClick ? DoubleClickItem : ClickItem;
			if (handler != null)
				handler(item, index, column.Name);
		}

		private void HeaderClicked(Column column)
		{
			if (ClickHeader != null)
				ClickHeader(column.Name);
			if (!column.CanSort || Sort == null)
				return;
			// Clicking a new column sorts ascending first; clicking the sorted column again flips
			// the direction.
			sortDown = sortColumn == column.Name ? !sortDown : false;
			sortColumn = column.Name;
			Sort(items, sortColumn, sortDown);
			// Refresh is used rather than Invalidate, so the scroll bar is updated as well after
			// the handler has run.
			Refresh();
		}

		private void MoveColumn(Column column, int target)
		{
			columns.Remove(column);
			// target is an index from before the removal. Example: with a, b, c, moving a onto c
			// gives b, c, a, while moving c onto a gives c, a, b.
			columns.Insert(target, column);
			SaveConfig();
			Invalidate();
		}

		#endregion

		#region Keyboard

		protected override bool IsInputKey(Keys keyData)
		{
			// Claiming these keys as input sends them to OnKeyDown instead of letting them move
			// the focus between controls.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled || items.Count == 0)
				return;
			// With no focus, index starts at -1, so Down lands on row 0 and Up is clamped to row
			// 0.
			int index = focusIndex;
			switch (e.KeyCode)
			{
				case Keys.Up: index--; break;
				case Keys.Down: index++; break;
				case Keys.PageUp: index -= VisibleRows; break;
				case Keys.PageDown: index += VisibleRows; break;
				case Keys.Home: index = 0; break;
				case Keys.End: index = items.Count - 1; break;
				case Keys.A:
					if (e.Control && IsMultiSelect && CanChangeSelection)
					{
						selection.UnionWith(items);
						RaiseSelectionChanged();
						e.Handled = true;
					}
					return;
				case Keys.Enter:
					if (focusIndex >= 0 && DoubleClickItem != null)
						DoubleClickItem(items[focusIndex], focusIndex, null);
					e.Handled = true;
					return;
				default:
					return;
			}
			e.Handled = true;
			// The target is clamped to the list, and shift extends from the anchor as it does with
			// the mouse.
			SelectByUser(Math.Max(0, Math.Min(items.Count - 1, index)), false, e.Shift);
		}

		/// <summary>
		/// Typed characters go to RedirectInputToTextbox, or search through Search from the
		/// focused row on; keys typed within a second add to the search text.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			// Control characters are ignored, except backspace, which still goes to a redirect
			// text box but starts no search.
			if (e.Handled || (char.IsControl(e.KeyChar) && e.KeyChar != '\b'))
				return;
			if (RedirectInputToTextbox != null)
			{
				RedirectInputToTextbox.Type(e.KeyChar);
				e.Handled = true;
				return;
			}
			if (Search == null || e.KeyChar == '\b' || items.Count == 0)
				return;
			e.Handled = true;
			DateTime now = DateTime.Now;
			// Example: typing "a" then "b" within a second searches for "ab", while a pause longer
			// than 1000 ms restarts the search with just the new key.
			if ((now - lastSearchKey).TotalMilliseconds > SearchResetMillis)
				searchText.Length = 0;
			lastSearchKey = now;
			searchText.Append(e.KeyChar);
			// A new search starts below the focused row, a longer one on it.
			int start = Math.Max(0, searchText.Length == 1 ? focusIndex + 1 : focusIndex);
			for (int n = 0; n < items.Count; n++)
			{
				// The search wraps around the list. Example: with 5 items, focus on row 3 and a
				// first key, rows 4, 0, 1, 2, 3 are tried in turn. With no focus, the search
				// starts at row 0.
				int i = (start + n) % items.Count;
				if (Search(items[i], searchText.ToString()))
				{
					// Stops at the first match; with no match, the selection stays as it was.
					SelectByUser(i, false, false);
					return;
				}
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Repaints because the selection colour and the focus rectangle depend on focus.
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			int width = ContentWidth;
			g.Clear(BackColor);

			int y = headerHeight;
			// Only the rows from topIndex that reach into the client area are painted.
			for (int index = topIndex; index < items.Count && y < ClientSize.Height; index++, y += itemHeight)
			{
				PaintRow(g, index, new Rectangle(0, y, width, itemHeight));
			}
			if (headerHeight > 0)
				PaintHeader(g, width);
		}

		private void PaintHeader(Graphics g, int width)
		{
			GraphicsUtil.DrawBarVerticalGradient(g, WinUtil.ColorControlLight, WinUtil.ColorControl, 0, 0, width, headerHeight);
			g.DrawLine(SystemPens.ControlDark, 0, headerHeight - 1, width, headerHeight - 1);
			for (int i = 0; i < columns.Count; i++)
			{
				Column column = columns[i];
				Rectangle r = GetColumnBounds(i);
				r.Height = headerHeight;
				// Leaves 3 pixels of padding on each side of the caption; the sort arrow takes 12
				// more.
				int textWidth = r.Width - 6;
				if (column.Name == sortColumn && sortColumn != null && column.ShowSortArrow)
				{
					// A small triangle: pointing down for a descending sort.
					int ax = r.Right - 12, ay = r.Top + headerHeight / 2;
					Point[] arrow = sortDown
						? new Point[] { new Point(ax, ay - 2), new Point(ax + 7, ay - 2), new Point(ax + 3, ay + 2) }
						: new Point[] { new Point(ax, ay + 2), new Point(ax + 7, ay + 2), new Point(ax + 3, ay - 2) };
					g.FillPolygon(SystemBrushes.ControlDark, arrow);
					textWidth -= 12;
				}
				if (StringUtil.IsNotEmpty(column.Caption) && textWidth > 0)
				{
					string caption = GraphicsUtil.ShortenText(g, Font, textWidth, column.Caption, "..", true);
					g.DrawString(caption, Font, SystemBrushes.ControlText, r.Left + 3, r.Top + (headerHeight - Font.Height) / 2);
				}
				g.DrawLine(SystemPens.ControlDark, r.Right - 1, 2, r.Right - 1, headerHeight - 3);
			}
		}

		private void PaintRow(Graphics g, int index, Rectangle row)
		{
			T item = items[index];
			bool selected = selection.Contains(item);
			Color textColor = ForeColor;
			if (selected)
			{
				// Without focus, selected rows use a blend of the highlight and background colours
				// and keep the normal text colour.
				Color back = Focused ? SystemColors.Highlight : GraphicsUtil.MixColors(SystemColors.Highlight, BackColor, 60);
				using (Brush brush = new SolidBrush(back))
					g.FillRectangle(brush, row);
				textColor = Focused ? SystemColors.HighlightText : ForeColor;
			}
			for (int i = 0; i < columns.Count; i++)
			{
				Rectangle r = GetColumnBounds(i);
				Rectangle cell = new Rectangle(r.Left, row.Top, r.Width, row.Height);
				Region clip = g.Clip;
				// Clipping each cell keeps long text and images out of the next column; the
				// previous clip is restored afterwards.
				g.SetClip(cell);
				PaintCell(g, columns[i], item, cell, textColor, selected);
				g.Clip = clip;
			}
			if (index == focusIndex && Focused)
				ControlPaint.DrawFocusRectangle(g, row);
		}

		private void PaintCell(Graphics g, Column column, T item, Rectangle cell, Color textColor, bool selected)
		{
			int x = cell.Left;
			foreach (ImageElement element in column.images)
			{
				Image image = element.getImage(item);
				if (image != null)
					g.DrawImage(image, x + (element.width - image.Width) / 2, cell.Top + (cell.Height - image.Height) / 2, image.Width, image.Height);
				x += element.width;
			}
			foreach (Delegate text in column.texts)
			{
				// A plain text delegate is wrapped in a default style. A null style skips that
				// text without moving x.
				XTextStyle style = text is GetText ? new XTextStyle(((GetText)text)(item)) : ((GetTextStyle)text)(item);
				if (style == null)
					continue;
				Rectangle r = new Rectangle(x + 2, cell.Top, cell.Right - x - 4, cell.Height);
				if (style.Progress >= 0)
					PaintProgress(g, r, style.Progress);
				// Selected rows and black style colours use the row's text colour, so other style
				// colours show only on unselected rows.
				Color color = selected || style.Color == XColor.Black ? textColor : WinUtil.ToColor(style.Color);
				// Each further text starts after the drawn width of the previous one plus 4
				// pixels.
				x += PaintText(g, style, r, color) + 4;
			}
		}

		private void PaintProgress(Graphics g, Rectangle r, int percent)
		{
			Rectangle bar = new Rectangle(r.Left, r.Top + 2, r.Width - 1, r.Height - 5);
			// The percentage is clamped to 0..100. Example: a bar 101 pixels wide at 50 % fills 50
			// pixels.
			int filled = bar.Width * Math.Max(0, Math.Min(100, percent)) / 100;
			GraphicsUtil.Draw3DBarVerticalGradient(g, Color.FromArgb(101, 151, 227), Color.FromArgb(49, 106, 197), bar.Left, bar.Top, bar.Left + filled, bar.Bottom);
			g.DrawRectangle(SystemPens.ControlDark, bar);
		}

		/// <summary>
		/// Draws the style's text shortened and aligned as it says; returns the width used.
		/// </summary>
		private int PaintText(Graphics g, XTextStyle style, Rectangle r, Color color)
		{
			if (StringUtil.IsEmpty(style.Text) || r.Width <= 0)
				return 0;
			string text = Shorten(g, style.Shorten, r.Width, style.Text);
			int width = GraphicsUtil.MeasureString(g, Font, text);
			int left = r.Left;
			// Text over a progress bar is centred, whatever the style's alignment.
			if (style.Align == HorzAlign.Center || style.Progress >= 0)
				left = r.Left + (r.Width - width) / 2;
			else if (style.Align == 2)
				left = r.Right - width;
			using (Brush brush = new SolidBrush(color))
			{
				g.DrawString(text, Font, brush, left, r.Top + (r.Height - Font.Height) / 2);
			}
			// The returned width never exceeds the rectangle, so any following text starts no
			// further right than the cell's edge.
			return Math.Min(width, r.Width);
		}

		private string Shorten(Graphics g, TextShortenAlgorithm algorithm, int width, string text)
		{
			switch (algorithm)
			{
				case TextShortenAlgorithm.BeginningWithDots:
					return GraphicsUtil.ShortenText(g, Font, width, text, "..", true);
				case TextShortenAlgorithm.FromStart:
					return GraphicsUtil.ShortenText(g, Font, width, text, "..", false);
				case TextShortenAlgorithm.Newsgroup:
				case TextShortenAlgorithm.Path:
				case TextShortenAlgorithm.PathSpace:
					return GroupShortName.ShortenGroupName(g, Font, width, text);
				case TextShortenAlgorithm.ShortenTop:
					return GroupShortName.ShortenGroupName2(g, Font, width, text);
			}
			// Any other algorithm leaves the text unshortened, and the cell clip cuts it at the
			// edge.
			return text;
		}

		#endregion
	}
}
