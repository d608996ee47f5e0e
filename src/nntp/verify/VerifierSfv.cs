/*
 * Reads an SFV checksum file into one CRC entry per "name checksum" line, skipping blank lines and
 * lines starting with ';'.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.verify
{
	public class VerifierSfv: Verifier
	{
		public override List<VerifyFileInfo> GetFileInfos(string verifyFile)
		{
			List<VerifyFileInfo> list = new List<VerifyFileInfo>();
			string[] lines = StringUtil.SplitLines(FileUtil.GetFileAsString(verifyFile));
			foreach (string line0 in lines) {
				if (StringUtil.IsEmpty(line0))
					continue;
				if (line0.StartsWith(";"))
					continue;
				string line = line0.Trim();
				// Splitting at the last space lets file names contain spaces. "my file.rar
				// 1A2B3C4D" yields "my file.rar" and "1A2B3C4D".
				int x = line.LastIndexOf(' ', line.Length-1);
				if (x == -1)
					continue;
				string crc = line.Substring(x+1, line.Length-x-1);
				string file = line.Substring(0,x).Trim();
				// The checksum needs at least 8 characters and is parsed as hexadecimal.
				if (crc.Length >= 8 && !StringUtil.IsEmpty(file)) {
					VerifyFileInfo inf = new VerifyFileInfo();
					inf.Filename = file;
					inf.IsCRC = true;
					inf.CRC = Convert.ToInt32(crc, 16);
					list.Add(inf);
				}
			}
			return list;
		}
	}
}
