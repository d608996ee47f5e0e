/*
 * Holds the fields read from one par1 file. DataOffset and DataSize matter only when IsData is
 * true, and FileDescriptions may be null. Print dumps these fields to the console.
 */
using System;
using System.Collections.Generic;

namespace NntpApp.par
{
	/**
	 * Represents a par1 file
	 */
	public class Par1File
	{
		public long Version;
		public int VolumeNumber;
		public int NumberOfFiles;
		public MD5Hash RecoverySetID;

		// raid files
		public List<FileDescription> FileDescriptions;

		// data file fields
		public bool IsData;
		public long DataOffset;
		public long DataSize;

		public Par1File()
		{
		}

		/// <summary>
		/// Skips the list when FileDescriptions is null. The slice start number is printed only for
		/// recoverable entries.
		/// </summary>
		public void Print()
		{
			Console.WriteLine("VolumeNumber = " + VolumeNumber);
			Console.WriteLine("NumberOfFiles = " + NumberOfFiles);
			Console.WriteLine("IsData = " + IsData);
			if (IsData)
			{
				Console.WriteLine("DataOffset = " + DataOffset);
				Console.WriteLine("DataSize = " + DataSize);
			}

			if (FileDescriptions != null)
			{
				foreach (FileDescription desc in FileDescriptions)
				{
					Console.WriteLine(desc.FileName + ", "
						+ desc.FileLength + ", "
						+ desc.FileHash
						+ (desc.IsRecoverable ? (", " + desc.SliceStartNumber) : ""));
				}
			}
		}
	} // class
} // ns
