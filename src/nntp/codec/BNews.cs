/*
 * Decodes BNews-encoded posts. FindStart parses the header line for the file name and size, and
 * Decode turns each 41-character block into 40 bytes, stopping writes at the declared size. Both
 * calls advance the shared lineIndex set by Init, so Decode continues from where FindStart
 * stopped.
 */
using System;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp.codec
{

	public class BNews: Decoder
	{
		static readonly int DATASIZE = 40;
		static readonly int CODESIZE = 41;

		private string[] lines;
		private int lineIndex = 0;

		private int filesize;
		private int written = 0;

		public override string GetName() { return "bnews"; }

		public override void Init(string[] lines, int index)
		{
			this.lines = lines;
			this.lineIndex = index;
		}

		public override bool FindStart(DecoderFileInfo info)
		{
			// Parts after the first carry no header; they are accepted with filesize and written
			// left unchanged.
			if (info.PartIndex > 1) return true;
			while (lineIndex < lines.Length && StringUtil.IsEmpty(lines[lineIndex])) 
			{
				lineIndex++;
			}
			if (lineIndex >= lines.Length) return false;

			String header = lines[lineIndex++].Trim();
			if (!header.StartsWith("<<BPST ") && !header.EndsWith(" !BPST>>")) return false;

			String filename = ExtractParam(header, "File");
			int size = StringUtil.ToInt(ExtractParam(header, "Size"), 0);
			if (filename == null || size == 0) return false;

			info.FileSize = size;
			info.FileName = filename;
			info.LineBegin = lineIndex-1;
			this.filesize = size;
			this.written = 0;
			return true;
		}

		/// <summary>
		/// Example: for "File=[my file.bin] Size=100 !BPST&gt;&gt;", File gives "my file.bin" and
		/// Size gives "100". A bracketed value may contain spaces; an unbracketed value must be
		/// followed by a space, or the result is null.
		/// </summary>
		private String ExtractParam(String header, String param)
		{
			int index = header.IndexOf(param + "=");
			if (index == -1) return null;
			index += param.Length + 1;
			if (index >= header.Length) return null;
			int indexEnd;
			if (header[index] == '[') 
			{
				index++;
				indexEnd = header.IndexOf("]", index);
			} 
			else 
			{
				indexEnd = header.IndexOf(" ", index);
			}
			if (indexEnd == -1) return null;
			return header.Substring(index, indexEnd-index);
		}

		public override void Decode(DecoderFileInfo info, Stream stream)
		{
			while (lineIndex < lines.Length) 
			{
				string lineStr = lines[lineIndex++];
				byte[] linebytes = new byte[lineStr.Length];
				for (int i=0; i<linebytes.Length; i++) {
					linebytes[i] = (byte)lineStr[i];
				}
				// Lines must be whole 41-character blocks. A line with remainder 40 gets a '.'
				// prepended to complete the block; any other remainder is rejected.
				int rest = linebytes.Length % CODESIZE;
				if (rest != 0) 
				{
					if (rest == DATASIZE) 
					{
						byte[] b2 = new byte[linebytes.Length+1];
						b2[0] = (byte)'.';
						Array.Copy(linebytes, 0, b2, 1, linebytes.Length);
						linebytes = b2;
					} 
					else 
					{
						throw new AppException(ErrorCode.ErrDecoder, "Bad Line");
					}
				}
				for (int i = 0; i < linebytes.Length; i+=CODESIZE) 
				{
					byte[] data = DecodeBlock(linebytes, i);
					// Example: a size of 100 writes 40, 40, then 20 bytes, and any later block
					// writes nothing.
					if (filesize - written < DATASIZE) 
					{
						if (filesize - written < 0) break;
						stream.Write(data, 0, filesize-written);
						written += filesize-written;
					} 
					else 
					{
						stream.Write(data, 0, DATASIZE);
						written += DATASIZE;
					}
				}
			}
		}

		/// <summary>
		/// Reads the block as one base-224 number, each character minus 32. The last character is
		/// taken first as the most significant digit, followed by characters 39 down to 0. The
		/// number lives in seven 48-bit limbs; each step multiplies only the limbs that can be
		/// nonzero and carries bits above 48 upward. Output byte j is byte j%6 of limb j/6, least
		/// significant first.
		/// </summary>
		static byte[] DecodeBlock(byte[] input, int offset) 
		{
			ulong[] bits = new ulong[7];
			byte[] plain = new byte[DATASIZE];
			bits[0] = (ulong)(input[offset+CODESIZE-1] - 32);
			int j=1;
			for (; j<7; j++) 
			{
				bits[j] = 0;
			}
			j=0;
			for (; j<DATASIZE; j++)
			{
				int i = 0;
				for (; i < j/6+1; i++) 
				{
					bits[i] *= 224;
				}
				bits[0] += (ulong)(input[offset + DATASIZE-1-j] - 32);
				i = 0;
				for (; i< (j+1)/6 ; i++) 
				{
					bits[i+1] += bits[i] >> 48;
					bits[i] &= 0xffffffffffff;
				}
			}
			j=0;
			for (; j<DATASIZE; j++) 
			{
				plain[j] = (byte)((bits[j/6] >> 8*(j%6)) & 0xff);
			}
			return plain;
		}

	}
}
