/*
 * Passes one part's text through as bytes. FindStart skips a mail header when one parses at the
 * start index and notes whether its Content-Transfer-Encoding asks for quoted-printable. Decode
 * then writes each remaining line, followed by CRLF.
 */
using System;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp.codec
{
	/// <summary>
	/// Plain text: the body after the header, quoted-printable decoded when the header says so.
	/// Chosen only by name.
	/// </summary>
	public class TextDecoder: Decoder
	{
		private string[] lines;
		private int lineIndex;
		/// <summary>
		/// Only FindStart sets this, so without that call Decode writes the lines unchanged.
		/// </summary>
		private bool quotedPrintable;

		public override string GetName() { return "text"; }

		public override void Init(string[] lines, int index)
		{
			this.lines = lines;
			this.lineIndex = index;
		}

		public override bool FindStart(DecoderFileInfo info)
		{
			MailHeader header = new MailHeader();
			int end = header.Parse(lines, lineIndex);
			// If no header parses, the body starts at the Init index; FindStart returns true
			// either way.
			if (end != -1)
			{
				string encoding = header.Get("content-transfer-encoding");
				quotedPrintable = encoding != null && encoding.Trim().ToLower() == "quoted-printable";
				lineIndex = end;
			}
			info.LineBegin = lineIndex;
			info.LineEnd = lines.Length - 1;
			return true;
		}

		public override void Decode(DecoderFileInfo info, Stream streamOut)
		{
			for (; lineIndex < lines.Length; lineIndex++)
			{
				string line = lines[lineIndex];
				bool softLineBreak = false;
				if (quotedPrintable)
					line = QuotedPrintable.Decode(line, out softLineBreak);
				// When QuotedPrintable.Decode reports a soft line break, no CRLF is added, and the
				// next line carries on this one.
				if (!softLineBreak)
					line += "\r\n";
				// Each char is written as its low byte.
				foreach (char c in line)
					streamOut.WriteByte((byte)c);
			}
		}
	}
}
