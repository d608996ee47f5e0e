using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NntpApp.util;

namespace NntpApp.par
{
	/// <summary>
	/// Reads the packets of a PAR2 file, little endian. A packet whose MD5 does not match is skipped;
	/// a header without the magic, or with a length below the 64-byte header or past the end of the
	/// file, ends the scan.
	/// </summary>
	public class Par2Reader
	{
		private Stream stream;
		private byte[] buf = new byte[16];

		public Par2Reader(Stream stream)
		{
			this.stream = stream;
		}

		/// <summary>
		/// The set ID of the first valid packet, or null.
		/// </summary>
		public static MD5Hash GetRecoverySetID(string path)
		{
			using (Stream s = File.OpenRead(path))
			{
				foreach (Par2Packet packet in new Par2Reader(s).ReadPackets())
				{
					return packet.RecoverySetID;
				}
			}
			return null;
		}

		public IEnumerable<Par2Packet> ReadPackets()
		{
			byte[] chunk = new byte[65536];
			long offset = 0;
			while (offset + Par2Packet.LengthHeader <= stream.Length)
			{
				stream.Seek(offset, SeekOrigin.Begin);
				if (GetAsciiString(8) != Par2Packet.PacketMagicSequence)
					yield break;
				long length = GetLong();
				if (length < Par2Packet.LengthHeader || offset + length > stream.Length)
					yield break;
				MD5Hash hash = GetMD5Hash();
				MD5 md5 = MD5.Create();
				for (long left = length - 32; left > 0; )
				{
					int n = stream.Read(chunk, 0, (int)Math.Min(left, chunk.Length));
					if (n <= 0)
						yield break;
					md5.TransformBlock(chunk, 0, n, null, 0);
					left -= n;
				}
				md5.TransformFinalBlock(chunk, 0, 0);
				if (new MD5Hash(md5.Hash) == hash)
				{
					stream.Seek(offset + 32, SeekOrigin.Begin);
					MD5Hash setID = GetMD5Hash();
					string type = GetAsciiString(16);
					Par2Packet packet = Par2Packet.New(type);
					packet.Offset = offset;
					packet.Length = length;
					packet.PacketHash = hash;
					packet.RecoverySetID = setID;
					packet.PacketType = type;
					packet.Read(this);
					if (packet.Valid)
						yield return packet;
				}
				offset += length;
			}
		}

		private byte[] Get(int len)
		{
			byte[] b = len <= buf.Length ? buf : new byte[len];
			if (StreamUtil.ReadFully(stream, b, 0, len) != len)
				throw new EndOfStreamException();
			return b;
		}

		/// <summary>
		/// One char per byte; NUL padding stays in the string.
		/// </summary>
		public string GetAsciiString(int len)
		{
			byte[] b = Get(len);
			StringBuilder sb = new StringBuilder(len);
			for (int i = 0; i < len; i++)
				sb.Append((char)b[i]);
			return sb.ToString();
		}

		public int GetInt()
		{
			return BitConverter.ToInt32(Get(4), 0);
		}

		public long GetLong()
		{
			return BitConverter.ToInt64(Get(8), 0);
		}

		public MD5Hash GetMD5Hash()
		{
			byte[] data = new byte[16];
			Array.Copy(Get(16), data, 16);
			return new MD5Hash(data);
		}
	}
}
