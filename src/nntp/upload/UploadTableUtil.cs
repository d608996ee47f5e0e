/*
 * Provides static helpers that add Upload-specific columns to a generic Table: an info marker, a
 * rating image, a per-upload icon and a colored title. The info and rating helpers also subscribe
 * to the table's DoubleClickItem event and act only when the click is on their own column key, so
 * each helper should be called once per table.
 */
using System.Diagnostics;
using System.Windows.Forms;

using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.nntp.upload;

namespace NntpApp.nntp.upload {
	public class UploadTableUtil {
		private static readonly XResource resources = new XResource();

		public static void AddColumnInfo(Table<Upload> table) {
			Table<Upload>.Column col = table.AddColumn("nfo", "", 20);
			col.AddImage(delegate(Upload upload) {
				return (upload.IsComment ? Images.Info : null);
			}, 20);
			table.DoubleClickItem += delegate(Upload item, int index, string column) {
				if (column == "nfo") {
					UploadUtilWindows.ShowNfoForUpload(item);
				}
			};
		}

		public static void AddColumnRating(Control control, Table<Upload> table) {
			Table<Upload>.Column col = table.AddColumn("rating", "", 44);
			col.AddImage(delegate(Upload upload) {
				return Images.Get(NntpUtil.GetUploadRatingStars(upload));
			}, 44);
			table.DoubleClickItem += delegate(Upload upload, int index, string column) {
				// A FilegroupID of 0 means there is no filegroup to open.
				if (column == "rating" && upload.FilegroupID != 0) {
					ZalraDorUtil.OpenFilegroup(control, upload.ToFilegroup(), FilegroupView.Tree);
				}
			};
		}

		public static void AddColumnIcon(Table<Upload> table) {
			Table<Upload>.Column col = table.AddColumn("icon", "", 20);
			col.MaxWidth = 20;
			col.CanSort = false;
			col.AddImage(delegate(Upload upload) {
				return UploadUtilWindows.GetIcon(upload);
			}, 20);
		}

		public static void AddColumnTitle(Table<Upload> table, int width) {
			Table<Upload>.Column col = table.AddColumn("title", resources["title"], width);
			// The first matching color wins: error state gives red, auto-upload gives green (but
			// only for admins), a seen filegroup gives blue, and anything else is black. A null
			// upload gets no style.
			col.AddTextStyle(delegate(Upload upload) {
				if (upload == null) {
					return null;
				}
				XColor color = XColor.Black;
				if (upload.State == Upload.StateError) {
					color = XColor.DarkRed;
				}
				else if (Program.IsFreezoneAdmin && upload.FlagAutoUpload) {
					color = XColor.DarkGreen;
				}
				else if (IsUploadSeen(upload)) {
					color = XColor.DarkBlue;
				}
				return new XTextStyle(upload.Title, color);
			});
		}

		/// <summary>
		/// Status is looked up by the filegroup ID as a string, and IDs of 0 or below are never
		/// seen.
		/// </summary>
		private static bool IsUploadSeen(Upload upload) {
			if (upload == null || upload.FilegroupID <= 0) {
				return false;
			}
			ArticleStatus.Status status = ArticleStatus.Instance.Get("" + upload.FilegroupID, false);
			return status != null && status.ThreadState == ViewState.Seen;
		}
	}
}
