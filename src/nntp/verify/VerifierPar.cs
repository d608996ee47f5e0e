/*
 * Reads the file list from a .par verification file. It checks the 8-byte header, seeks to a fixed
 * position holding the file count and the offset of the first file entry, and then walks the
 * entries. Each entry is read at the current offset, and the offset is moved past it. The file is
 * closed even when the header check or parsing throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NntpApp.nntp.verify
{
	/**
	 * Verifies files agains checksums stored in a .par file.
	 */
	public class VerifierPar : Verifier
	{
		public override List<VerifyFileInfo> GetFileInfos(string verifyFile)
		{
			Stream stream = File.OpenRead(verifyFile);
			try
			{
				CheckHeader(stream);

				// start of main packet
				stream.Seek(8 + 8 + 16 + 16 + 8, SeekOrigin.Begin);
				long fileCount = ParUtil.ReadQWord(stream);

				// only small files allowed
				if (fileCount < 0 || fileCount > 255)
				{
					throw new Exception("Invalid number of files: " + fileCount);
				}

				long fileDescriptionOffset = ParUtil.ReadQWord(stream);

				List<VerifyFileInfo> res = new List<VerifyFileInfo>();
				for (long i = 0; i < fileCount; i++)
				{
					res.Add(ReadFileEntry(stream, ref fileDescriptionOffset));
				}

				return res;
			}
			finally
			{
				stream.Close();
			}
		}

		/**
		 * Checks if the specified stream has a PAR header
		 */
		private void CheckHeader(Stream stream)
		{
			string correctHeader = "PAR\0\0\0\0\0";
			foreach (char expectedChar in correctHeader)
			{
				if (stream.ReadByte() != expectedChar)
				{
					throw new Exception("Invalid Header");
				}
			}
		}

		/**
		 * Reads one file entry, file entries have different sizes
		 */
		private VerifyFileInfo ReadFileEntry(Stream stream, ref long offset)
		{
			VerifyFileInfo info = new VerifyFileInfo();

			// Entries differ in size, so each one starts where the previous packet ended.
			stream.Seek(offset, SeekOrigin.Begin);
			long packetSize = ParUtil.ReadQWord(stream);
			ParUtil.ReadQWord(stream);
			info.IsSize = true;
			info.Size = ParUtil.ReadQWord(stream);
			info.IsMD5 = true;
			info.MD5 = ParUtil.ReadByteArray(stream, 16);
			info.IsMD5_16k = true;
			info.MD5_16k = ParUtil.ReadByteArray(stream, 16);

			// The fixed fields read above take 8 + 8 + 8 + 16 + 16 = 56 bytes, and the rest is a
			// two-byte-per-character name. For example, packetSize 76 gives (76 − 56) / 2 = 10
			// characters.
			long fileNameLen = (packetSize - (8 + 8 + 16 + 16 + 8)) / 2;
			StringBuilder fileName = new StringBuilder();
			for (int i = 0; i < fileNameLen; i++)
			{
				// low byte first
				char ch = (char)stream.ReadByte();
				ch |= (char)(stream.ReadByte() << 8);
				fileName.Append(ch);
			}
			info.Filename = fileName.ToString();

			offset += packetSize;

			return info;
		}
	} // class
} // ns
