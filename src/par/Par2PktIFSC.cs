namespace NntpApp.par
{
	/// <summary>
	/// Input file slice checksums: the MD5 and CRC32 of each slice of one file, the last slice
	/// padded with zeros to the slice size.
	/// </summary>
	public class Par2PktIFSC : Par2Packet
	{
		public MD5Hash FileID;
		public MD5Hash[] SliceHashes;
		public uint[] SliceCRCs;

		public override void Read(Par2Reader reader)
		{
			FileID = reader.GetMD5Hash();
			int num = (int)((LengthBody - 16) / 20);
			SliceHashes = new MD5Hash[num];
			SliceCRCs = new uint[num];
			for (int i = 0; i < num; i++)
			{
				SliceHashes[i] = reader.GetMD5Hash();
				SliceCRCs[i] = (uint)reader.GetInt();
			}
		}
	}
}
