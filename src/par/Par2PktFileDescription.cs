/*
 * Reads a PAR2 file-description packet body: file ID, full-file hash, 16 KB hash and length, then
 * the file name filling the rest.
 */
using System;
using System.Text;

namespace NntpApp.par 
{

	public class Par2PktFileDescription: Par2Packet 
	{
		public MD5Hash FileID;
		public MD5Hash FileHash;
		public MD5Hash FileHash16k;
		public long FileLength;
		public String FileName;

		public Par2PktFileDescription() : base()
		{
		}

		public override void Read(Par2Reader reader)
		{
			FileID = reader.GetMD5Hash();
			FileHash = reader.GetMD5Hash();
			FileHash16k = reader.GetMD5Hash();
			FileLength = reader.GetLong();
			// The fixed fields take 56 bytes, three 16-byte hashes plus an 8-byte length.
			FileName = reader.GetAsciiString((int)(LengthBody - 56));
			FileName = AutoDetectUTF8.Convert(FileName);
		}

		public override string ToString() 
		{
			return base.ToString() + ", length=" + FileLength + ", name=" + FileName;
		}
	}


}
