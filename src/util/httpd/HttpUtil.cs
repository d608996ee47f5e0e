using System.IO;
using System.Text; 

namespace NntpApp.util.httpd
{
	public class HttpUtil
	{
		private HttpUtil()
		{
		}

		/// <summary>
		/// Reads bytes up to a newline, dropping every carriage return and mapping each byte to one
		/// char; end of stream before the newline throws and loses the partial line.
		/// </summary>
		public static string ReadLine(Stream stream)
		{
			StringBuilder sb = new StringBuilder();
			for (;;) 
			{
				int c = stream.ReadByte();
				if (c == -1) throw new EndOfStreamException();
				if (c == '\r') continue;
				if (c == '\n') break;
				sb.Append((char) c);
			}
			return sb.ToString();
		}

	}
}
