/*
 * Holds the expected checks for one file. Each Is* flag marks whether its matching value was
 * supplied, and SortFilename orders entries by Filename.
 */
using System;
using NntpApp.util;

namespace NntpApp.nntp.verify
{
	public class VerifyFileInfo
	{
		public VerifyStatus Status;
		public string Filename;
		public string Comment;

		public bool IsSize;
		public long Size;

		public bool IsMD5;
		public byte[] MD5;

		public bool IsMD5_16k;
		public byte[] MD5_16k;

		public bool IsCRC;
		public int CRC;

		public class SortFilename: DelegateComparer<VerifyFileInfo>
		{
			public override IComparable Get(VerifyFileInfo inf)
			{
				return inf.Filename;
			}
		}
	}
}
