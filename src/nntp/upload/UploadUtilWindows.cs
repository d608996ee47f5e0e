/*
 * UI helpers for uploads. ShowLog and ShowNfoForUpload fetch text over RPC on a background thread,
 * then open a window on the main thread. GetIcon picks a list icon from the upload's flags or type
 * bits. The remaining helpers open a link, a filegroup or the new-upload dialog. A null upload
 * makes each method do nothing or return false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.forms;
using NntpApp.util;
using NntpApp.nntp.server;

namespace NntpApp.nntp.upload
{
	public class UploadUtilWindows
	{
		public static void ShowLog (Upload upload)
		{
			if (upload == null)
				return;
			// The RPC call runs off the UI thread; only creating the window is passed back to the
			// main thread.
			ThreadUtil.StartThread ("UploadLog", delegate {
				string log;
				using (RpcClient client = RpcClient.Upload()) {
					log = UploadRPC.GetLog (client, upload.ID);
				}
				ThreadUtilWindows.RunInMainThreadWait (delegate {
					UploadLog win = new UploadLog (upload, log);
					win.Show();
				});
			});
		}


		public static Image GetIcon (Upload upload)
		{
			// Only when IsFreezoneAdmin is set: IsRSS is checked before FlagUploadFromRss, and an
			// error or retry flag adds a warning overlay. An RSS upload with FlagUploadError gets
			// the warning even if FlagAutoUpload is set.
			if (Program.IsFreezoneAdmin && upload != null) {
				if (upload.IsRSS) {
					if (upload.FlagUploadError)
						return GraphicsUtil.CombineImages (Images.RSS_Orange, Images.Warning);
					if (!upload.FlagAutoUpload)
						return Images.RSS_Orange;
					return Images.GetUpload (Images.RSS_Orange);
				}
				if (upload.FlagUploadFromRss) {
					if (upload.FlagUploadRetry)
						return GraphicsUtil.CombineImages (Images.RSS_Blue, Images.Warning); 
					if (!upload.FlagAutoUpload)
						return Images.RSS_Blue;
					return Images.GetUpload (Images.RSS_Blue);
				}
				if (upload.FlagAutoUpload)
					return Images.ArrowRightGreen;
			}

			// Reached by non-admins and by admin uploads that match no flag; an unknown type falls
			// back to the NZB image.
			Image image = GetBaseIcon (upload);
			if (image != null)
				return Images.GetUpload (image);
			return Images.GetUpload (Images.NZB);
		}


		private static Image GetBaseIcon (Upload upload)
		{
			if (upload == null || upload.Type == 0)
				return null;

			int type = upload.Type;
			// Bit 1024 marks par files and the low ten bits hold the type. For example, 1026 gives
			// par true and type 2, so AudioPar.
			bool par = ((type & 1024) != 0);
			type &= 1023;

			if (type == 1)
				return Images.Image;
			else if (type == 2)
				return (par ? Images.AudioPar : Images.Audio);
			else if (type == 3)
				return Images.Movie;
			else if (type == 4)
				return (par ? Images.CompressedPar : Images.Compressed);
			return null;
		}


		public static void ShowNfoForUpload (Upload upload)
		{
			if (upload == null || !upload.IsComment)
				return;
			ThreadUtil.StartThread ("GetUploadNfo", delegate {
				string nfo;
				using (RpcClient client = new RpcClient(RpcClient.ServerType.Comment)) {
					nfo = UploadRPC.GetUploadNfo (client, upload.ID);
				}
				// An empty result opens no window.
				if (StringUtil.IsNotEmpty (nfo)) {
					ThreadUtilWindows.RunInMainThreadWait (ZalraDor.Instance, delegate {
						NfoViewer win = new NfoViewer (upload.Title, nfo);
						win.Show();
					});
				}
			});
		}


		public static void OpenUploadLink (Upload upload)
		{
			// Only the first link is checked and opened.
			if (upload != null && upload.Links.Length >= 1 && UploadUtil.IsValidUploadLink (upload.Links[0]))
				WinUtil.OpenURL (upload.Links[0]);
		}


		public static bool OpenUploadFilegroup (Upload upload)
		{
			// A FilegroupID of 0 means there is nothing to open, so false is returned.
			if (upload == null || upload.FilegroupID == 0)
				return false;
			Filegroup group = upload.ToFilegroup();
			ZalraDorUtil.OpenFilegroup (ZalraDor.Instance, group, false, false);
			return true;
		}


		public static bool ShowNewUploadForm (bool isRSS)
		{
			return ShowNewUploadForm (null, null, null, isRSS);
		}


		public static bool ShowNewUploadForm (Upload upload, string title, string url, bool isRSS)
		{
			if (!Program.UploadAllowed)
				return false;
			// The info form is shown before the dialog opens.
			InfoUploadForm.Show(true, false, false);
			using (NewUploadForm form = new NewUploadForm (upload, title, url, isRSS)) {
				// True only when the dialog closes with OK.
				return form.ShowDialog (ZalraDor.Instance) == DialogResult.OK;
			}
		}
	}
}
