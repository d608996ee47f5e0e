/*
 * Binary encoding for RPC calls over one stream: big-endian integers, flag-terminated lists, and
 * length-prefixed strings and byte arrays. Writes go through an RpcWriteStream and need Flush.
 * Reads go through a 4 KB buffer that refills from a GZip decompressor while EnableGZipCompression
 * is set. A received string can later be referred to by number, which ties the reader's numbering
 * to the order in which strings arrive.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using NntpApp.util;

namespace NntpApp.nntp.server
{

	public class RpcStream
	{
		public bool EnableGZipCompression;
		Stream streamBase;
		Stream streamRead;
		Stream streamReadGZip;
		Stream streamWrite;

		int bufInSize;
		int bufInOff;
		byte[] bufIn = new byte[1024 * 4];

		/// <summary>
		/// Cache of received strings by id. It is cleared at 2000 entries, while nextID keeps
		/// counting up.
		/// </summary>
		Map<int, string> idToString = new Map<int, string>();
		int nextID = 1;

		public RpcStream(Stream stream)
		{
			streamBase = stream;
			streamRead = stream;
			streamReadGZip = null;
			streamWrite = new RpcWriteStream(stream);
		}

		public void Flush()
		{
			streamWrite.Flush();
		}

		public void Close()
		{
			streamBase.Close();
		}

		void Out(int b)
		{
			streamWrite.WriteByte((byte) b);
		}

		int In()
		{
			if (bufInOff >= bufInSize) RefillInBuffer();
			return bufIn[bufInOff++] & 0xff;
		}

		void RefillInBuffer()
		{
			if (EnableGZipCompression) 
			{
				if (streamReadGZip == null) 
				{
					// Created lazily on the first refill of a call and told to leave the
					// underlying stream open; EndOfMethodCall closes it so the next call starts a
					// new decompressor.
					streamReadGZip = new GZipStream(streamRead, CompressionMode.Decompress, true);
				}
				bufInSize = streamReadGZip.Read(bufIn, 0, bufIn.Length);
			} 
			else 
			{
				bufInSize = streamRead.Read(bufIn, 0, bufIn.Length);
			}
			bufInOff = 0;
			// A closed or exhausted stream surfaces as EndOfStreamException in the middle of
			// whatever value was being read.
			if (bufInSize <= 0) throw new EndOfStreamException();
		}

		public void EndOfMethodCall()
		{
			if (streamReadGZip != null) 
			{
				streamReadGZip.Close();
				streamReadGZip = null;
			}
		}

		public void SendWord(int w)
		{
			Out(w >> 8);
			Out(w);
		}

		public int GetWord()
		{
			int b1 = In();
			int b2 = In();
			return (b1 << 8) | b2;
		}

		public void SendInt(int i)
		{
			Out(i >> 24);
			Out(i >> 16);
			Out(i >> 8);
			Out(i);
		}

		public int GetInt()
		{
			int b1 = In();
			int b2 = In();
			int b3 = In();
			int b4 = In();
			// In returns 0 to 255, so the bytes combine without sign bleed; a first byte of 128 or
			// more gives a negative int.
			return (b1 << 24) | (b2 << 16) | (b3 << 8) | b4;
		}

		public void SendLong(long val)
		{
			for (int i = 56; i >= 0; i-= 8) 
			{
				Out((int)(val >> i));
			}
		}

		public long GetLong()
		{
			long val = 0;
			for (int i = 56; i >= 0; i-= 8) 
			{
				val |= ((long)In()) << i;
			}
			return val;
		}

		/// <summary>
		/// Sends the length, then each UTF-16 code unit as 2 bytes, a different layout from what
		/// GetString reads; null goes out as an empty string.
		/// </summary>
		public void SendString(String str)
		{
			if (str == null) str = "";
			SendInt(str.Length);
			foreach (char c in str) 
			{
				SendWord(c);
			}
		}

		public String GetString()
		{
			return GetString(1024 * 512);
		}

		/// <summary>
		/// A leading flag picks the form. True means a 4-byte id of a string received earlier.
		/// False means a UTF-8 byte array, at most maxLength bytes and 512 KB by default, which
		/// gets the next id.
		/// </summary>
		public String GetString(int maxLength)
		{
			bool cached = GetBool();
			if (cached) 
			{
				int id = GetInt();
				string s = idToString[id];
				if (s == null) throw new Exception("Internal error (string compression)");
				return s;
			}
			else 
			{
				int id = nextID++;
				string s = Encoding.UTF8.GetString(GetByteArray(maxLength));
				idToString[id] = s;
				if (idToString.Count >= 2000) 
				{
					idToString.Clear();
				}
				return s;
			}
		}

		public void SendStringA(String str)
		{
			SendInt(str.Length);
			foreach (char c in str) 
			{
				Out(c);
			}
		}

		public String GetStringA()
		{
			return GetString();
		}

		public void SendBool(bool val)
		{
			Out(val ? 1 : 0);
		}

		public bool GetBool()
		{
			return In() != 0;
		}

		public void SendDate(DateTime date)
		{
			SendLong(date.Ticks);
		}

		public DateTime GetDate()
		{
			return new DateTime(GetLong());
		}

		public byte[] GetByteArray(int maxLength)
		{
			int len = GetInt();
			if (len < 0 || len > maxLength) throw new Exception("Invalid byte array length: " + len);
			if (len == 0) return new byte[0];
			byte[] b = new byte[len];
			int boff = 0;
			while (len > 0) 
			{
				if (bufInOff >= bufInSize) RefillInBuffer();
				int cc = Math.Min(len, bufInSize - bufInOff);
				Array.Copy(bufIn, bufInOff, b, boff, cc);
				boff += cc;
				len -= cc;
				bufInOff += cc;
			}
			return b;
		}

		public void SendByteArray(byte[] data, int off, int len)
		{
			if (data == null) 
			{
				SendInt(0);
				return;
			}
			SendInt(len);
			streamWrite.Write(data, off, len);
		}

		/// <summary>
		/// Each element is preceded by true and the list ends with false, so null and empty lists
		/// encode the same.
		/// </summary>
		public void SendLongList(System.Collections.Generic.IEnumerable<long> list)
		{
			if (list != null) 
			{
				foreach (long id in list) 
				{
					SendBool(true);
					SendLong(id);
				}
			}
			SendBool(false);
		}

		public void SendIntList(System.Collections.Generic.IEnumerable<int> list)
		{
			if (list != null) 
			{
				foreach (int id in list) 
				{
					SendBool(true);
					SendInt(id);
				}
			}
			SendBool(false);
		}

	}
}
