/*
 * Summarises one day of a group's thumbnails as a file-ID range and count, with the day packed
 * into an int.
 */
using System;
using NntpApp.util;

namespace NntpApp.nntp.thumbnail
{
	public class ThumbnailOverview
	{
		public long GroupID;
		public int Date;
		public long FileIDFirst;
		public long FileIDLast;
		public int NumFiles;

		public ThumbnailOverview() {}

		/// <summary>
		/// Unpacks year*10000 + month*100 + day, the form FromDateTime builds; values that give an
		/// impossible date make the DateTime constructor throw.
		/// </summary>
		public static DateTime ToDateTime(int date)
		{
			int day = date % 100;
			int month = date / 100 % 100;
			int year = date / 10000;
			return new DateTime(year, month, day);
		}

		public static int FromDateTime(DateTime time)
		{
			int year = time.Year;
			int month = time.Month;
			int day = time.Day;
			return year*10000 + month*100 + day;
		}

		public class SortDate: DelegateComparer<ThumbnailOverview>
		{
			public override IComparable Get(ThumbnailOverview over) { return over.Date; }
		}
	}	
}
