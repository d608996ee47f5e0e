using System;

namespace NntpApp.nntp.codec
{
	/// <summary>
	/// What a decoder found in the lines of one part: the file, its size and where its data is.
	/// PartIndex is 1-based.
	/// </summary>
	public class DecoderFileInfo
	{
		public string FileName;
		public long FileSize;
		public int LineBegin;
		public int LineEnd;
		public int PartIndex = 1;
		/// <summary>yEnc: byte range of this part in the file (begin is 1-based, 0 = unknown).</summary>
		public long PartBegin;
		public long PartEnd;
	}
}
