/*
 * Reads a PAR2 file packet by packet from offset 0 and collects every file description as a
 * VerifyFileInfo. ReadPacket seeks to the shared offset, checks the magic, reads length and type,
 * and advances the offset past the packet. ReadFileInfo then seeks back into that packet's body.
 * The scan ends at the first position without the magic, including end of file where ReadByte
 * gives -1. The stream is closed in finally even when a read throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NntpApp.nntp.verify
{
	public class VerifierPar2 : Verifier
	{
		private class Packet
		{
			/// <summary>
			/// Sixteen raw type bytes, each read as one char, are compared with this constant.
			/// </summary>
			public const string Type_FileDescription = "PAR 2.0\0FileDesc";
			public long OffsetData;
			public long Length;
			public long LengthData;
			public string Type;
		}
		/// <summary>
		/// Header layout: 8 magic bytes, 8 length bytes, 32 skipped bytes, then the 16-byte type,
		/// 64 bytes in all.
		/// </summary>
		private const int LengthHeader = 64;
		public override List<VerifyFileInfo> GetFileInfos(string verifyFile)
		{
			List<VerifyFileInfo> list = new List<VerifyFileInfo>();
			Stream stream = File.OpenRead(verifyFile);
			try
			{
				long offset = 0L;
				while (true)
				{
					VerifierPar2.Packet packet = this.ReadPacket(stream, ref offset);
					if (packet == null)
					{
						break;
					}
					if (packet.Type.Equals(VerifierPar2.Packet.Type_FileDescription))
					{
						VerifyFileInfo verifyFileInfo = this.ReadFileInfo(stream, packet);
						if (verifyFileInfo != null)
						{
							list.Add(verifyFileInfo);
						}
					}
				}
			}
			finally
			{
				stream.Close();
			}
			return list;
		}
		private VerifierPar2.Packet ReadPacket(Stream stream, ref long offset)
		{
			stream.Seek(offset, SeekOrigin.Begin);
			string magic = "PAR2\0PKT";
			for (int i = 0; i < magic.Length; i++)
			{
				if (stream.ReadByte() != magic[i])
				{
					return null;
				}
			}
			VerifierPar2.Packet packet = new VerifierPar2.Packet();
			packet.Length = ParUtil.ReadQWord(stream);
			// A declared length below the header ends the scan. This also stops a zero length from
			// rereading the same offset forever.
			if (packet.Length < LengthHeader)
			{
				return null;
			}
			stream.Seek(32L, SeekOrigin.Current);
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < 16; i++)
			{
				// Each byte maps to exactly one char, so the comparison with the type constant is
				// byte for byte.
				stringBuilder.Append((char)stream.ReadByte());
			}
			packet.Type = stringBuilder.ToString();
			packet.OffsetData = offset + LengthHeader;
			packet.LengthData = packet.Length - LengthHeader;
			// The next packet begins at offset plus the declared length, at least the header.
			offset += packet.Length;
			return packet;
		}
		private VerifyFileInfo ReadFileInfo(Stream stream, VerifierPar2.Packet packet)
		{
			// Skips the first 16 body bytes. After that come the full-file MD5, the MD5 of the
			// first 16k, then the 8-byte size.
			stream.Seek(packet.OffsetData + 16L, SeekOrigin.Begin);
			VerifyFileInfo verifyFileInfo = new VerifyFileInfo();
			verifyFileInfo.IsMD5 = true;
			verifyFileInfo.MD5 = ParUtil.ReadByteArray(stream, 16);
			verifyFileInfo.IsMD5_16k = true;
			verifyFileInfo.MD5_16k = ParUtil.ReadByteArray(stream, 16);
			verifyFileInfo.IsSize = true;
			verifyFileInfo.Size = ParUtil.ReadQWord(stream);
			StringBuilder stringBuilder = new StringBuilder();
			// The fixed part is 16+16+16+8 = 56 bytes, and the rest is the name, cut at the first
			// NUL. For example, LengthData 120 gives up to 64 name bytes.
			int nameLength = (int)(packet.LengthData - 56L);
			for (int i = 0; i < nameLength; i++)
			{
				char c = (char)stream.ReadByte();
				if (c == '\0')
				{
					break;
				}
				stringBuilder.Append(c);
			}
			verifyFileInfo.Filename = stringBuilder.ToString();
			return verifyFileInfo;
		}
	}
}
