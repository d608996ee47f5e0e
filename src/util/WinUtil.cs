using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

using NntpApp.nntp;

namespace NntpApp.util
{
	/// <summary>
	/// Helpers for forms and controls: texts, layout fix-ups, busy cursor, shell and window calls.
	/// The shell32/user32/winmm calls have stand-ins under Mono (stubs/win, mapped in App.config).
	/// </summary>
	public static class WinUtil
	{
		/// <summary>
		/// The main window; set by it on creation, null while there is none (web GUI alone).
		/// </summary>
		public static MainWindow MainWindow;

		public static readonly Color ColorControl = SystemColors.Control;
		public static readonly Color ColorControlLight = GraphicsUtil.MixColors(SystemColors.Control, Color.White, 50);

		#region Texts

		/// <summary>
		/// Each control's text becomes the resource named like the control, where there is one.
		/// </summary>
		public static void Translate(XResource resources, params Control[] controls)
		{
			foreach (Control c in controls)
			{
				if (c == null)
					continue;
				string text = resources.GetStringNull(c.Name);
				if (text != null)
					c.Text = text;
			}
		}

		public static void Translate(XResource resources, MenuItem item, string key)
		{
			item.Text = resources.Get(key, item.Text);
		}

		public static void Translate(XResource resources, ToolStripItem item, string key)
		{
			item.Text = resources.Get(key, item.Text);
		}

		#endregion

		#region Busy cursor

		public static void SetBusy(bool busy)
		{
			if (MainWindow != null)
				SetBusy(MainWindow.GetForm(), busy);
			else
				Cursor.Current = busy ? Cursors.WaitCursor : Cursors.Default;
		}

		public static void SetBusy(Control control, bool busy)
		{
			Cursor.Current = busy ? Cursors.WaitCursor : Cursors.Default;
			if (control != null && !control.IsDisposed)
				control.UseWaitCursor = busy;
		}

		/// <summary>
		/// Runs the work on a thread of that name while the control shows the wait cursor.
		/// </summary>
		public static void SetBusy(string name, Control control, ThreadStart run)
		{
			SetBusy(control, true);
			ThreadUtil.StartThread(name, delegate
			{
				try
				{
					run();
				}
				catch (Exception e)
				{
					AppLog.Log(e);
				}
				finally
				{
					ThreadUtilWindows.RunInMainThreadNoWait(control, delegate { SetBusy(control, false); });
				}
			});
		}

		#endregion

		#region Colours and layout

		public static Color ToColor(XColor c)
		{
			return Color.FromArgb(c.A, c.R, c.G, c.B);
		}

		/// <summary>
		/// Gives the control and its children the program's colours in place of the system ones.
		/// </summary>
		public static void InitColors(Control control)
		{
			if (control.BackColor == SystemColors.Control)
				control.BackColor = ColorControl;
			else if (control.BackColor == SystemColors.ControlLight)
				control.BackColor = ColorControlLight;
			foreach (Control child in control.Controls)
				InitColors(child);
		}

		/// <summary>
		/// Lays the controls out in a row from the first one's position. Labels, check boxes,
		/// radio buttons and buttons are sized to their text; an int is the gap before the next
		/// control (default 4).
		/// </summary>
		public static void FixLayout(Graphics g, params object[] items)
		{
			Control last = null;
			int gap = 4;
			foreach (object o in items)
			{
				if (o is int)
				{
					gap = (int)o;
					continue;
				}
				Control c = o as Control;
				if (c == null)
					continue;
				int textWidth = GraphicsUtil.MeasureString(g, c.Font, c.Text);
				if (c is CheckBox || c is RadioButton)
					c.Width = textWidth + 20;
				else if (c is Button)
					c.Width = Math.Max(c.Width, textWidth + 16);
				else if (c is Label)
					c.Width = textWidth + 4;
				if (last != null)
					c.Left = last.Right + gap;
				last = c;
				gap = 4;
			}
		}

		/// <summary>
		/// Widens buttons whose text does not fit; a right-anchored button keeps its right edge.
		/// </summary>
		public static void FixButtons(Graphics g, params Button[] buttons)
		{
			foreach (Button b in buttons)
			{
				int width = GraphicsUtil.MeasureString(g, b.Font, b.Text) + 16;
				if (width <= b.Width)
					continue;
				if ((b.Anchor & AnchorStyles.Right) != 0 && (b.Anchor & AnchorStyles.Left) == 0)
					b.Left -= width - b.Width;
				b.Width = width;
			}
		}

		/// <summary>
		/// Enter presses ok, Escape presses cancel (or ok where there is no cancel button).
		/// </summary>
		public static void FixOKCancel(Form form, Button ok, Button cancel)
		{
			form.AcceptButton = ok;
			form.CancelButton = cancel != null ? cancel : ok;
		}

		/// <summary>
		/// Sets the bounds; int.MinValue keeps that value.
		/// </summary>
		public static void SetBounds(Control c, int x, int y, int width, int height)
		{
			c.SetBounds(
				x == int.MinValue ? c.Left : x,
				y == int.MinValue ? c.Top : y,
				width == int.MinValue ? c.Width : width,
				height == int.MinValue ? c.Height : height);
		}

		public static void SetBottom(Control c, int bottom)
		{
			c.Height = bottom - c.Top;
		}

		public static void AlignRight(Control c, int right)
		{
			c.Width = right - c.Left;
		}

		/// <summary>
		/// Keeps at most maxLines lines; with caretToEnd the caret goes behind the text.
		/// </summary>
		public static void LimitTextBoxLines(TextBox textBox, int maxLines, bool caretToEnd)
		{
			string[] lines = textBox.Lines;
			if (lines.Length <= maxLines)
				return;
			string[] kept = new string[maxLines];
			Array.Copy(lines, kept, maxLines);
			textBox.Lines = kept;
			if (caretToEnd)
				textBox.SelectionStart = textBox.Text.Length;
		}

		/// <summary>
		/// Hides separators at the start, at the end and after another visible separator.
		/// </summary>
		public static void FixContextMenuSeperators(ContextMenuStrip menu)
		{
			ToolStripItem last = null;
			foreach (ToolStripItem item in menu.Items)
			{
				if (item is ToolStripSeparator)
					item.Available = last != null && !(last is ToolStripSeparator);
				if (item.Available)
					last = item;
			}
			if (last is ToolStripSeparator)
				last.Available = false;
		}

		/// <summary>
		/// Makes the tab control show exactly these pages, in this order.
		/// </summary>
		public static void SyncTabPages(TabControl tabControl, List<TabPage> pages)
		{
			for (int i = tabControl.TabPages.Count - 1; i >= 0; i--)
			{
				if (!pages.Contains(tabControl.TabPages[i]))
					tabControl.TabPages.RemoveAt(i);
			}
			for (int i = 0; i < pages.Count; i++)
			{
				int index = tabControl.TabPages.IndexOf(pages[i]);
				if (index == i)
					continue;
				if (index >= 0)
					tabControl.TabPages.RemoveAt(index);
				tabControl.TabPages.Insert(i, pages[i]);
			}
		}

		#endregion

		#region Windows

		public static IntPtr GetWindowHandle()
		{
			return MainWindow != null ? MainWindow.GetForm().Handle : IntPtr.Zero;
		}

		/// <summary>
		/// Restores and activates the form; false if it is gone.
		/// </summary>
		public static bool BringToFront(Form form)
		{
			if (form == null || form.IsDisposed)
				return false;
			if (form.WindowState == FormWindowState.Minimized)
				form.WindowState = FormWindowState.Normal;
			form.Show();
			form.BringToFront();
			form.Activate();
			return true;
		}

		/// <summary>
		/// Draws the user's attention to the main window, back from the tray if it is there.
		/// Callable from any thread.
		/// </summary>
		public static void FlashWindow()
		{
			MainWindow window = MainWindow;
			if (window == null)
				return;
			ThreadUtilWindows.RunInMainThreadNoWait(window.GetControl(), delegate
			{
				if (window.IsMinimizedInTray)
					window.UndoMinimizeToTray();
				FlashWindow(window.GetForm(), true);
			});
		}

		/// <summary>
		/// Flashes the form's caption and task bar entry unless it has the focus.
		/// </summary>
		public static void FlashWindow(Form form, bool invert)
		{
			if (form == null || form.IsDisposed || form.ContainsFocus)
				return;
			NativeFlashWindow(form.Handle, invert);
		}

		[DllImport("user32.dll", EntryPoint = "FlashWindow")]
		private static extern bool NativeFlashWindow(IntPtr hwnd, bool invert);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hwnd);

		#endregion

		#region Shell

		[DllImport("shell32.dll", EntryPoint = "ShellExecuteW", CharSet = CharSet.Unicode)]
		public static extern IntPtr ShellExecute(IntPtr hwnd, string verb, string file, string parameters, string directory, int showCmd);

		/// <summary>
		/// Opens the URL (or mail address) with the user's program for it, through the shell (Mono's
		/// Process.Start finds no program for a URL or document).
		/// </summary>
		public static void OpenURL(string url)
		{
			try
			{
				ShellExecute(IntPtr.Zero, "open", url, null, null, 1);
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		/// <summary>
		/// Runs program with the arguments through the shell.
		/// </summary>
		public static void OpenURL(IntPtr hwnd, string program, string verb, string arguments)
		{
			ShellExecute(hwnd, verb, program, arguments, null, 1);
		}

		/// <summary>
		/// Opens a file with the program registered for its type, or a folder in the file manager.
		/// </summary>
		public static void OpenFile(string path)
		{
			try
			{
				ShellExecute(IntPtr.Zero, "open", path, null, null, 1);
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		/// <summary>
		/// True where the registry names a program for the extension (".pls").
		/// </summary>
		public static bool IsFileTypeRegistered(string extension)
		{
			try
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
				{
					return key != null && StringUtil.IsNotEmpty(key.GetValue("") as string);
				}
			}
			catch (Exception e)
			{
				AppLog.Log(e);
				return false;
			}
		}

		public static void SetClipboard(string text)
		{
			try
			{
				if (StringUtil.IsEmpty(text))
					Clipboard.Clear();
				else
					Clipboard.SetText(text);
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHFILEOPSTRUCT
		{
			public IntPtr hwnd;
			public uint wFunc;
			public string pFrom;
			public string pTo;
			public ushort fFlags;
			public bool fAnyOperationsAborted;
			public IntPtr hNameMappings;
			public string lpszProgressTitle;
		}

		private const uint FO_DELETE = 3;
		private const ushort FOF_SILENT = 0x4, FOF_NOCONFIRMATION = 0x10, FOF_ALLOWUNDO = 0x40, FOF_NOERRORUI = 0x400;

		[DllImport("shell32.dll", EntryPoint = "SHFileOperationW", CharSet = CharSet.Unicode)]
		private static extern int SHFileOperation(ref SHFILEOPSTRUCT op);

		/// <summary>
		/// Moves the file to the recycle bin, without asking; false if that failed.
		/// </summary>
		public static bool DeleteFileUsingRecycleBin(string path)
		{
			SHFILEOPSTRUCT op = new SHFILEOPSTRUCT();
			op.wFunc = FO_DELETE;
			op.pFrom = Path.GetFullPath(path) + "\0\0";
			op.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI;
			return SHFileOperation(ref op) == 0 && !op.fAnyOperationsAborted;
		}

		private const int SND_ASYNC = 0x1, SND_NODEFAULT = 0x2, SND_ALIAS = 0x10000;

		[DllImport("winmm.dll", EntryPoint = "PlaySoundW", CharSet = CharSet.Unicode)]
		private static extern bool NativePlaySound(string sound, IntPtr module, int flags);

		/// <summary>
		/// Plays a system sound by its name ("MailBeep"), without waiting.
		/// </summary>
		public static void PlaySound(string alias)
		{
			try
			{
				NativePlaySound(alias, IntPtr.Zero, SND_ALIAS | SND_ASYNC | SND_NODEFAULT);
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		public static void PlayPingSound()
		{
			PlaySound("SystemAsterisk");
		}

		#endregion
	}
}
