/*
 * Windows-side helpers for tables that list newsgroups.
 */
using System;
using System.Windows.Forms;
using System.Security.AccessControl;

using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.controls;

namespace NntpApp.util
{
	public static class NntpUtilWindows
	{
		public static void SaveLoginInRegistry()
		{
		}

		private static readonly XResource resources = new XResource();

		public delegate Newsgroup GetNewsgroupDlg<T>(T item);

		/// <summary>
		/// Adds a "size" column 100 wide whose cells draw a progress value computed from each row's
		/// newsgroup size; rows for which the delegate yields no newsgroup get no style.
		/// </summary>
		public static Table<T>.Column AddNewsgroupSizeColumn<T>(Table<T> table, GetNewsgroupDlg<T> getNewsgroup)
		{
			Table<T>.Column col = table.AddColumn("size", resources["size"], 100);
			col.AddTextStyle(delegate(T item)
			{
				Newsgroup ng = getNewsgroup(item);
				if (ng == null) return null;
				XTextStyle style = new XTextStyle();
				style.Progress = NntpUtil.GetNewsgroupSize(ng);
				return style;
			});
			return col;
		}
	}
}
