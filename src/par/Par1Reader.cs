/*
 * ReadFile checks the magic, fills a Par1File from the fixed header fields and then walks the file
 * list at listOffset. It is self-contained: no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NntpApp.par
{
	/// <summary>
	/// Reads a PAR1 file (.par, .p01, ...): the 96-byte header, then the file list. With a progress,
	/// the control hash over the file from offset 0x20 on is checked too, and a damaged file gives
	/// null.
	/// </summary>
	public class Par1Reader
	{
		private Par1Reader()
		{
		}

		public static Par1File ReadFile(string path, ProgressStatus progress)
		{
			using (Stream stream = File.OpenRead(path))
			{
				BinaryReader r = new BinaryReader(stream);
				if (Encoding.ASCII.GetString(r.ReadBytes(8)) != "PAR\0\0\0\0\0")
					return null;
				Par1File par = new Par1File();
				par.Version = r.ReadInt64();
				MD5Hash control = new MD5Hash(r.ReadBytes(16));
				par.RecoverySetID = new MD5Hash(r.ReadBytes(16));
				// Header counts are stored as 64-bit values and cut to int here.
				par.VolumeNumber = (int)r.ReadInt64();
				par.NumberOfFiles = (int)r.ReadInt64();
				long listOffset = r.ReadInt64();
				r.ReadInt64();
				par.DataOffset = r.ReadInt64();
				par.DataSize = r.ReadInt64();
				// Volume 0 carries no recovery data; only later volumes do.
				par.IsData = par.VolumeNumber > 0;

				par.FileDescriptions = new List<FileDescription>();
				stream.Seek(listOffset, SeekOrigin.Begin);
				int slice = 0;
				for (int i = 0; i < par.NumberOfFiles; i++)
				{
					// An entry's size counts its 56 fixed bytes (8+8+8+16+16) plus the UTF-16
					// name, so size 76 gives a 10-char name.
					long size = r.ReadInt64();
					FileDescription desc = new FileDescription();
					desc.IsRecoverable = (r.ReadInt64() & 1) != 0;
					desc.FileLength = r.ReadInt64();
					desc.FileHash = new MD5Hash(r.ReadBytes(16));
					desc.FileHash16k = new MD5Hash(r.ReadBytes(16));
					desc.FileNameOriginal = Encoding.Unicode.GetString(r.ReadBytes((int)size - 56));
					if (desc.IsRecoverable)
					{
						// Recoverable files get one slice each in list order, so flags 1,0,1 give
						// slices 0 and 1.
						desc.SliceStartNumber = slice++;
						desc.NumSlices = 1;
					}
					par.FileDescriptions.Add(desc);
				}

				if (progress != null)
				{
					// 0x20 skips the magic, version and the control hash itself (8+8+16 bytes).
					stream.Seek(0x20, SeekOrigin.Begin);
					byte[] hash = MD5.Create().ComputeHash(new ReadProgressStream(stream, progress, stream.Length - 0x20));
					if (new MD5Hash(hash) != control)
						return null;
				}
				return par;
			}
		}
	}
}
