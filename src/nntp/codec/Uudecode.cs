using System;
using System.IO;
using System.Text.RegularExpressions;
using NntpApp.util;

namespace NntpApp.nntp.codec
{
	/// <summary>
	/// uuencode: "begin 644 name", lines whose first char gives the byte count and whose groups of
	/// 4 chars hold 3 bytes (char-32), then "`" and "end". Later parts of a multipart post carry
	/// data lines only.
	/// </summary>
	public class Uudecode: Decoder
	{
		private static readonly Regex Begin = new Regex(@"^begin\s+[0-7]{3,4}\s+(.+)$");

		private string[] lines;
		private int lineIndex;

		public override string GetName() { return "uudecode"; }

		public override void Init(string[] lines, int index)
		{
			this.lines = lines;
			this.lineIndex = index;
		}

		public override bool FindStart(DecoderFileInfo info)
		{
			for (int i = lineIndex; i < lines.Length; i++)
			{
				Match m = Begin.Match(lines[i]);
				if (m.Success)
				{
					info.FileName = m.Groups[1].Value.Trim();
					info.LineBegin = i;
					lineIndex = i + 1;
					return true;
				}
			}
			if (info.PartIndex > 1)
			{
				// continuation: the data starts at the first full-length line
				for (int i = lineIndex; i < lines.Length; i++)
				{
					if (lines[i].Length > 0 && lines[i][0] == 'M' && IsDataLine(lines[i]))
					{
						info.LineBegin = lineIndex = i;
						return true;
					}
				}
			}
			return false;
		}

		public override void Decode(DecoderFileInfo info, Stream streamOut)
		{
			byte[] buf = new byte[64];
			for (; lineIndex < lines.Length; lineIndex++)
			{
				string line = lines[lineIndex];
				if (line == "end" || line.StartsWith("end ")) break;
				if (!IsDataLine(line)) continue;
				int n = (line[0] - 32) & 63;
				int pos = 1;
				int len = 0;
				while (len < n)
				{
					int c0 = Get(line, pos), c1 = Get(line, pos + 1), c2 = Get(line, pos + 2), c3 = Get(line, pos + 3);
					buf[len++] = (byte)((c0 << 2) | (c1 >> 4));
					if (len < n) buf[len++] = (byte)((c1 << 4) | (c2 >> 2));
					if (len < n) buf[len++] = (byte)((c2 << 6) | c3);
					pos += 4;
				}
				streamOut.Write(buf, 0, n);
			}
			info.LineEnd = lineIndex;
		}

		/// <summary>A data line holds at least the chars its length byte announces.</summary>
		private static bool IsDataLine(string line)
		{
			if (line.Length == 0) return false;
			int n = (line[0] - 32) & 63;
			return n > 0 && line.Length >= 1 + (n + 2) / 3 * 4 - 2 && line.Length <= 1 + (n + 2) / 3 * 4 + 2;
		}

		private static int Get(string line, int pos)
		{
			return pos < line.Length ? (line[pos] - 32) & 63 : 0;
		}
	}
}
