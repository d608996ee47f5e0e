/*
 * Decodes one yEnc part from an array of lines. FindStart scans from the Init index for an
 * "=ybegin" line that has a name, fills the file info from it and from an "=ypart" line that may
 * follow, and leaves lineIndex on the first data line. Decode unescapes each line, streams the
 * bytes out and keeps a running CRC32 and byte count; at "=yend" it passes both to Check. GetValue
 * and GetLong read the "key=value" fields and give null or 0 when a key is absent.
 */
using System;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp.codec
{
	/// <summary>
	/// yEnc (version 1.3): "=ybegin", for parts "=ypart begin= end=", data lines where each byte is
	/// stored as (byte+42) and critical ones escaped with '=' and +64, then "=yend" with the CRC32 of
	/// the part (pcrc32) or of a single-part file (crc32). A CRC or size mismatch is an ErrDecoder.
	/// </summary>
	public class YEnc: Decoder
	{
		private string[] lines;
		private int lineIndex;

		public override string GetName() { return "yenc"; }

		public override void Init(string[] lines, int index)
		{
			this.lines = lines;
			this.lineIndex = index;
		}

		public override bool FindStart(DecoderFileInfo info)
		{
			for (; lineIndex < lines.Length; lineIndex++)
			{
				string line = lines[lineIndex];
				if (!line.StartsWith("=ybegin ")) continue;

				string name = GetName(line);
				// An "=ybegin" line without a usable name is skipped, and the scan goes on.
				if (name == null) continue;
				info.FileName = name;
				info.FileSize = GetLong(line, "size");
				int part = (int)GetLong(line, "part");
				// If part is absent or 0, info keeps the PartIndex it already had.
				if (part > 0) info.PartIndex = part;
				info.LineBegin = lineIndex++;
				// These are reset so that a single-part file, which has no "=ypart" line, leaves
				// both at 0; Check then compares against crc32 instead of pcrc32.
				info.PartBegin = 0;
				info.PartEnd = 0;
				if (lineIndex < lines.Length && lines[lineIndex].StartsWith("=ypart "))
				{
					info.PartBegin = GetLong(lines[lineIndex], "begin");
					info.PartEnd = GetLong(lines[lineIndex], "end");
					lineIndex++;
				}
				return true;
			}
			return false;
		}

		public override void Decode(DecoderFileInfo info, Stream streamOut)
		{
			// The CRC starts at all ones and is inverted by the xor at "=yend".
			uint crc = 0xFFFFFFFF;
			long written = 0;
			byte[] buf = new byte[1024];
			for (; lineIndex < lines.Length; lineIndex++)
			{
				string line = lines[lineIndex];
				if (line.StartsWith("=yend"))
				{
					info.LineEnd = lineIndex;
					Check(line, info, written, crc ^ 0xFFFFFFFF);
					return;
				}
				// A line never decodes to more bytes than it has chars, so a buffer as long as the
				// line is enough.
				if (buf.Length < line.Length) buf = new byte[line.Length];
				int n = 0;
				for (int i = 0; i < line.Length; i++)
				{
					int c = line[i];
					if (c == '=')
					{
						// A lone '=' at the end of a line is dropped.
						if (++i >= line.Length) break;
						c = line[i] - 64;
					}
					// Example: 'k' (107) gives 65, which is 'A'. The pair "=J" gives 74-64=10, and
					// 10-42 wraps to 224 in the byte cast.
					buf[n++] = (byte)(c - 42);
				}
				crc = Crc32.Update(crc, buf, n);
				streamOut.Write(buf, 0, n);
				written += n;
			}
			throw new AppException(ErrorCode.ErrDecoder, "yEnc: =yend missing in " + info.FileName);
		}

		private static void Check(string yend, DecoderFileInfo info, long written, uint crc)
		{
			long size = GetLong(yend, "size");
			// A size that is absent or zero skips this check.
			if (size > 0 && size != written)
				throw new AppException(ErrorCode.ErrDecoder, "yEnc: size " + written + " instead of " + size + " in " + info.FileName);
			string expected = GetValue(yend, info.PartBegin > 0 ? "pcrc32" : "crc32");
			uint value;
			// A CRC that is absent or not hex skips the comparison.
			if (expected != null && uint.TryParse(expected, System.Globalization.NumberStyles.HexNumber, null, out value) && value != crc)
				throw new AppException(ErrorCode.ErrDecoder, "yEnc: CRC error in " + info.FileName + " part " + info.PartIndex);
		}

		/// <summary>The name runs to the end of the line and may contain blanks.</summary>
		private static string GetName(string line)
		{
			int i = line.IndexOf(" name=");
			if (i == -1) return null;
			string name = line.Substring(i + 6).Trim();
			return name.Length == 0 ? null : name;
		}

		private static string GetValue(string line, string key)
		{
			// The leading space lets a key at the very start of the line match, and stops a key
			// from matching the tail of a longer key. Example: in "=yend size=100", " size=" is
			// found at 6, where "size" also starts in line, so i = 6+5 = 11, the '1'.
			int i = (" " + line).IndexOf(" " + key + "=");
			if (i == -1) return null;
			i += key.Length + 1;
			int end = line.IndexOf(' ', i);
			return (end == -1 ? line.Substring(i) : line.Substring(i, end - i)).Trim();
		}

		private static long GetLong(string line, string key)
		{
			long value;
			return long.TryParse(GetValue(line, key), out value) ? value : 0;
		}

		/// <summary>CRC32 as zip and yEnc use it (polynomial 0xEDB88320).</summary>
		private static class Crc32
		{
			private static readonly uint[] Table = CreateTable();

			private static uint[] CreateTable()
			{
				uint[] table = new uint[256];
				for (uint i = 0; i < 256; i++)
				{
					uint c = i;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					table[i] = c;
				}
				return table;
			}

			public static uint Update(uint crc, byte[] buf, int len)
			{
				for (int i = 0; i < len; i++)
					crc = Table[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
				return crc;
			}
		}
	}
}
