/*
 * Describes one packet in a PAR2 file by its start offset and total length, and derives the body
 * and end positions from them. New maps the 16-character type string to a subclass, which fills in
 * its own fields through Read. Unknown types get the base class, whose Read does nothing.
 */
namespace NntpApp.par
{
	public class Par2Packet
	{
		public long Offset;
		public long Length;
		public MD5Hash PacketHash;
		public MD5Hash RecoverySetID;
		public string PacketType;
		public bool Valid = true;
		/// <summary>
		/// Body and end follow from this header size. For example, Offset 1000 and Length 200 give
		/// a body starting at 1064 with 136 bytes, ending at 1200.
		/// </summary>
		public const int LengthHeader = 64;
		public const string PacketMagicSequence = "PAR2\0PKT";
		public const string TypeFileDescription = "PAR 2.0\0FileDesc";
		public const string TypeMain = "PAR 2.0\0Main\0\0\0\0";
		public const string TypeCreator = "PAR 2.0\0Creator\0";
		public const string TypeIFSC = "PAR 2.0\0IFSC\0\0\0\0";
		public const string TypeRecoverySlice = "PAR 2.0\0RecvSlic";
		public long LengthBody
		{
			get
			{
				return this.Length - LengthHeader;
			}
		}
		public long OffsetBody
		{
			get
			{
				return this.Offset + LengthHeader;
			}
		}
		public long OffsetEnd
		{
			get
			{
				return this.Offset + this.Length;
			}
		}
		public virtual void Read(Par2Reader reader)
		{
		}
		public override string ToString()
		{
			return this.PacketType + ", size=" + this.Length;
		}
		/// <summary>
		/// Types match only as exact strings, including their NUL padding.
		/// </summary>
		public static Par2Packet New(string packetType)
		{
			if (packetType == TypeFileDescription)
			{
				return new Par2PktFileDescription();
			}
			if (packetType == TypeMain)
			{
				return new Par2PktMain();
			}
			if (packetType == TypeIFSC)
			{
				return new Par2PktIFSC();
			}
			if (packetType == TypeRecoverySlice)
			{
				return new Par2PktRecoverySlice();
			}
			if (packetType == TypeCreator)
			{
				return new Par2PktCreator();
			}
			return new Par2Packet();
		}
	}
}
