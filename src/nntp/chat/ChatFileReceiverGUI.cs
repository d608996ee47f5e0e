/*
 * Receives an incoming chat file by opening a receive window for it and feeding that window the
 * transfer status. SetFileInfo keeps only the bare file name, passes it through
 * SecurityUtil.CheckFilename, and hands _SetFileInfo to ZalraDor.Instance.Invoke, which creates
 * and shows the form. SetStatus stores each status under a lock and forwards it to the form once
 * the form exists. _SetFileInfo replays a status that arrived before the form was ready. An
 * exception in any of these steps, or closing the window, ends in DoCancel.
 */
namespace NntpApp.nntp.chat
{
	using System;
	using System.Windows.Forms;
	
	using NntpApp.util;
	using NntpApp.forms;
	
	public class ChatFileReceiverGUI : ChatFileReceiver
	{
		private volatile FileInfo fileInfo = null;
		private volatile Status status = null;
		private volatile ChatReceiveFileForm form = null;
		
		public ChatFileReceiverGUI()
		{
		}
		
		protected override void SetFileInfo(FileInfo fileInfo)
		{
			try
			{
				// Any folder part of the sender's name is dropped first; an exception from either
				// call cancels the transfer.
				fileInfo.Filename = FileNameUtil.GetFilenameWithoutFolder(fileInfo.Filename);
				fileInfo.Filename = SecurityUtil.CheckFilename(fileInfo.Filename, true);
				
				this.fileInfo = fileInfo;
				ZalraDor.Instance.Invoke(new SetFileInfoDlg(_SetFileInfo), new Object[]{ fileInfo });
			}
			catch (Exception)
			{
				DoCancel();
			}
		}
		
		protected override void SetStatus(Status status)
		{
			lock (this)
			{
				this.status = status;
			}
			
			// A cancelled transfer still records the latest status but stops pushing it to the
			// form.
			if (this.cancel)
			{
				return;
			}
			
			try
			{
				// The form stays null until _SetFileInfo publishes it, so a status that comes
				// earlier is only stored here and applied there.
				if (form != null)
				{
					form.Invoke(new SetStatusDlg(form.SetStatus), new Object[]{ status });
				}
			}
			catch (Exception)
			{
				DoCancel();
			}
		}
		
		private delegate void SetFileInfoDlg(FileInfo fileInfo);
		
		private void _SetFileInfo(FileInfo fileInfo)
		{
			try
			{
				ChatReceiveFileForm newForm = new ChatReceiveFileForm(fileInfo);
				// The window handle is created before the form is published, so status updates
				// from the network thread can always be invoked on it.
				IntPtr handle = newForm.Handle;
				form = newForm;
				
				// This takes the same lock that SetStatus writes under, so a status stored before
				// the form was assigned is shown at once instead of waiting for the next update.
				lock (this)
				{
					if (this.status != null)
					{
						form.SetStatus(status);
					}
				}
				
				form.FileSelected += new ChatReceiveFileForm.FileSelectedDlg(this.form_FileSelected);
				// Closing the window by any means cancels the transfer.
				form.Closed += new EventHandler(this.frm_Closed);
				form.Show();
				form.BringToFront();
				WinUtil.FlashWindow(form, false);
			}
			catch (Exception)
			{
				DoCancel();
			}
		}
		
		private void frm_Closed(object sender, EventArgs e)
		{
			// form closed
			DoCancel();
		}
		
		private void form_FileSelected(string path)
		{
			SetAccept(path);
		}

		private delegate void SetStatusDlg(Status status);
	}
}
