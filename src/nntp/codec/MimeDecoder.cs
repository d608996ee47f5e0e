/*
 * Finds a base64 MIME attachment in article lines and writes its decoded bytes to a stream.
 * Callers run Init, then FindStart, then Decode: FindStart looks for a part header within the next
 * 100 lines, fills the file info and moves index to where the header parse ended. Decode continues
 * from that index up to the next line starting with "--". The file name comes from the
 * Content-Type name= attribute or, failing that, Content-Disposition filename=.
 */
using System;
using System.Text;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp.codec
{
	public class MimeDecoder: Decoder
	{
		private string[] lines;
		private int index;

		public MimeDecoder() 
		{
		}
		
		public override void Init(string[] lines, int index) 
		{
			this.lines = lines;
			this.index = index;
		}

		public override bool FindStart(DecoderFileInfo info) 
		{
			int max = Math.Min(lines.Length, index+100); // search in the next 100 rows

			for(int i = index; i < max; i++) 
			{
				string lower = lines[i].ToLower();
				if(lower.StartsWith("content-type:") || lower.StartsWith("content-transfer-encoding:")) 
				{
					// Walks back from the matching line to the nearest line starting with "--",
					// taken as the part boundary; the header is parsed from the line after it.
					int hdrStart = FindHeaderStart(lines, i);
					if(hdrStart != -1) 
					{
						MailHeader header = new MailHeader();
				
						int end = header.Parse(lines, hdrStart+1);
						if(end != -1) 
						{
							string type = header.Get("content-type");
							if(type != null) 
							{
								string encoding = header.Get("content-transfer-encoding");
								if(encoding != null && encoding.ToLower().Equals("base64"))
								{
									string file = FindFileName(header);
									if(file != null) 
									{
										info.FileName = file;
										info.LineBegin = hdrStart;
										// LineEnd is set to the article's last line; the real end
										// is found only while decoding.
										info.LineEnd = lines.Length-1;
										index = end;
										return true;
									}
								}
							}
						}
					}
				}
			}

			return false;
		}

		private int FindHeaderStart(string[] lines, int idx) 
		{
			for(int i = idx; i >= 0; i--) 
			{
				if(lines[i].StartsWith("--")) 
				{
					return i;
				}
			}
			return -1;
		}

		private string FindFileName(MailHeader header) 
		{
			string file = ExtractAttribute(header, "Content-Type", "name=");
			if(file != null)
			{
				return file;
			}
			file = ExtractAttribute(header, "Content-Disposition", "filename=");
			if(file != null)
			{
				return file;
			}
			return null;
		}

		private string ExtractAttribute(MailHeader header, string field, string attr)
		{
			string fieldValue = header.Get(field);
			if(fieldValue == null)
			{
				return null;
			}
			int at = fieldValue.IndexOf(attr);
			if(at == -1)
			{
				return null;
			}
			at = at + attr.Length;

			StringBuilder value = new StringBuilder();
			bool quoted = false;
			// A value opening with a quote runs to the closing quote, so filename="a b.txt" gives
			// a b.txt; an unquoted value stops at a space, a control character or ';', so
			// name=pic.jpg; x gives pic.jpg.
			for(int i = at; i < fieldValue.Length; i++) 
			{
				char ch = fieldValue[i];
				if(ch == '"') 
				{
					if(quoted)
					{
						break; // end quote
					}
					else if(i == at)
					{
						quoted = true; // begin quote
						continue;
					}
				}
				if((!quoted) && (ch <= ' ' || ch == ';'))
				{
					break;
				}
				value.Append(ch);
			}
			if(value.Length == 0)
			{
				return null;
			}

			return value.ToString();
		}

		public override void Decode(DecoderFileInfo info, Stream streamOut) 
		{
			while(index < lines.Length) 
			{
				string line = lines[index];
				if(line.StartsWith("--"))
				{
					// end boundary
					break;
				}
				if(!StringUtil.IsEmpty(line))
				{
					Base64Encoding.DecodeLine(line, streamOut);
				}
				index++;
			}
		}

		public override string GetName()
		{
			return "mime";
		}
	}
}
