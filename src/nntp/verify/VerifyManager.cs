/*
 * Lists a verify file's entries by picking a verifier for its type. PAR2 is tested first, then
 * PAR1, then SFV; the SFV test ignores the incomplete-download suffix. A file on disk can also be
 * checked against one entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using NntpApp.par;
using NntpApp.util;

namespace NntpApp.nntp.verify
{
	/// <summary>
	/// Lists the files of a verify file (.par/.pNN, .par2, .sfv) and checks a file against its
	/// entry.
	/// </summary>
	public class VerifyManager
	{
		private VerifyManager()
		{
		}

		/// <summary>
		/// null when path is no verify file.
		/// </summary>
		public static List<VerifyFileInfo> ListFiles(string path)
		{
			Verifier verifier = null;
			if (Par2Util.IsPar2File(path))
				verifier = new VerifierPar2();
			else if (Par2Util.IsPar1File(path))
				verifier = new VerifierPar();
			else if (FileNameUtil.IsExtension(FileNameUtil.RemoveIncomplete(path), ".sfv"))
				verifier = new VerifierSfv();
			return verifier == null ? null : verifier.GetFileInfos(path);
		}

		/// <summary>
		/// Checks run from cheapest to costliest: existence, then size when the entry has one, then
		/// MD5 if present, else CRC-32. With no checksum, a matching size counts as OK; an entry
		/// with neither gives IncompleteDir.
		/// </summary>
		public static VerifyStatus Verify(VerifyFileInfo info, string path)
		{
			if (!File.Exists(path))
				return VerifyStatus.NotFound;
			if (info.IsSize && new FileInfo(path).Length != info.Size)
				return VerifyStatus.Size;
			if (!info.IsMD5 && !info.IsCRC)
				return info.IsSize ? VerifyStatus.OK : VerifyStatus.IncompleteDir;
			// FileShare.ReadWrite lets the file be opened even while another handle still has it
			// open for writing.
			using (Stream s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				if (info.IsMD5)
					return new MD5Hash(MD5.Create().ComputeHash(s)) == new MD5Hash(info.MD5) ? VerifyStatus.OK : VerifyStatus.Error;
				byte[] buf = new byte[65536];
				// The CRC starts at 0xFFFFFFFF and is inverted after the last 64 KB block before
				// it is compared with the stored value.
				uint crc = 0xFFFFFFFF;
				for (int n; (n = s.Read(buf, 0, buf.Length)) > 0; )
					crc = Crc32.Update(crc, buf, 0, n);
				return ~crc == (uint)info.CRC ? VerifyStatus.OK : VerifyStatus.Error;
			}
		}
	}
}
