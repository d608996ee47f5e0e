using System;
using NntpApp.util;

namespace NntpApp.par
{
	/// <summary>
	/// One file of a PAR set. FilePath is where its data was found (or belongs); slices are
	/// numbered across the set from SliceStartNumber on.
	/// </summary>
	public class FileDescription
	{
		public string FileName;
		public string FileNameOriginal;
		public string FilePath;
		public long FileLength;
		public MD5Hash FileHash;
		public MD5Hash FileHash16k;
		public bool IsRecoverable;
		public int SliceStartNumber;
		public int NumSlices;
		public int NumFoundSlices;
		public FileStatus Status;

		public class SortFilename : DelegateComparer<FileDescription>
		{
			public override IComparable Get(FileDescription desc)
			{
				return desc.FileName.ToLower();
			}
		}

		public class SortFilesize : DelegateComparer<FileDescription>
		{
			public override IComparable Get(FileDescription desc)
			{
				return desc.FileLength;
			}
		}

		public class SortStatus : DelegateComparer<FileDescription>
		{
			public override IComparable Get(FileDescription desc)
			{
				return desc.Status;
			}

			public override IComparable Get2(FileDescription desc)
			{
				return desc.FileName.ToLower();
			}
		}
	}
}
