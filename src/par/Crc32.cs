namespace NntpApp.par
{
	/// <summary>
	/// CRC32 as PAR2, SFV and RAR use it (polynomial 0xEDB88320), on the raw register: start with
	/// 0xFFFFFFFF, invert at the end.
	/// </summary>
	public class Crc32
	{
		public static readonly uint[] Table = MakeTable();

		private Crc32()
		{
		}

		private static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			return table;
		}

		public static uint Update(uint crc, byte[] buf, int offset, int length)
		{
			for (int i = offset; i < offset + length; i++)
				crc = Table[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}

		public static uint Compute(byte[] buf, int offset, int length)
		{
			return ~Update(0xFFFFFFFF, buf, offset, length);
		}
	}
}
