/*
 * Implements the Par2Calc arithmetic on 16-bit Galois field words in managed code, using logarithm
 * tables. The constructor builds the log and antilog tables first, because the four byte-pair
 * multiplication tables are filled by calling Multiply, which reads them. Process multiplies a
 * buffer of little-endian 16-bit words by a factor and XORs the result into a destination. The two
 * row methods apply the same log tables directly to ushort arrays.
 */
namespace NntpApp.par
{
	/// <summary>
	/// Optimized par2 calcualtions implementation for .NET framework.
	/// </summary>
	/// <remarks>
	/// Slower than the DLL version, but compatible with all .NET-supported platforms.
	/// </remarks>
	public class Par2CalcImplDotNet : Par2Calc
	{
        private const int NW = 65536;

        private ushort[] LogTable;
        private ushort[] InverseLogTable;

        private ushort[][] MultiplyLowLow;
        private ushort[][] MultiplyLowHigh;
        private ushort[][] MultiplyHighLow;
        private ushort[][] MultiplyHighHigh;

        public Par2CalcImplDotNet()
        {
            SetupLogTables();
            SetupMultiplyTables();
        }

        public override string Name
        {
            get { return ".NET"; }
        }

        private void SetupLogTables()
        {
            // Intermediate values are reduced by this polynomial whenever a left shift sets bit
            // 16.
            int Polynomial = 0x1100B;

            LogTable = new ushort[NW];
            // Twice the field size, so the sum of two logs (up to 2*65534), or a log plus 65535 in
            // Divide and DivideRowBy, can index it without a modulo.
            InverseLogTable = new ushort[NW*2];

            uint b = 1;
            for (int log = 0; log < NW-1; log++)
            {
                LogTable[b] = (ushort)log;
                InverseLogTable[log] = (ushort)b;
					
                b <<= 1;
                // For example, after log 15 b is 0x8000. Shifting gives 0x10000, and XOR with the
                // polynomial clears bit 16, leaving 0x100B as the antilog of 16.
                if ((b & NW) > 0)
                    b = b ^ (uint)Polynomial;
            }

            // Logs repeat with period 65535, so the upper part copies the lower. For example,
            // InverseLogTable[65535] equals InverseLogTable[0], which is 1.
            for(int i=NW-1; i<NW*2; i++)
                InverseLogTable[i] = InverseLogTable[i % (NW-1)];
        }

        private int Multiply(int a, int b)
        {
            // Zero has no logarithm, so it is handled before any table lookup.
            if (a == 0 || b == 0)
                return 0;
            return InverseLogTable[LogTable[a] + LogTable[b]];
        }

        private int Divide(int a, int b)
        {
            if (a == 0 || b == 0)
                return 0;
            // Adding 65535 keeps the index non-negative when log a is smaller than log b.
            return InverseLogTable[LogTable[a] - LogTable[b] + (NW-1)];
        }

        private void SetupMultiplyTables()
        {
            MultiplyLowLow = new ushort[256][];
            MultiplyLowHigh = new ushort[256][];
            MultiplyHighLow = new ushort[256][];
            MultiplyHighHigh = new ushort[256][];

            // Row A, column B: each table holds the product of two bytes, each placed in the low
            // or high half of a word. For example, MultiplyLowHigh[A][B] is A times B*256, so four
            // tables cover every byte pairing of two 16-bit words.
            for(int A=0; A<256; A++)
            {
                MultiplyLowLow[A] = new ushort[256];
                MultiplyLowHigh[A] = new ushort[256];
                MultiplyHighLow[A] = new ushort[256];
                MultiplyHighHigh[A] = new ushort[256];

                for(int B=0; B<256; B++)
                {
                    MultiplyLowLow[A][B] = (ushort)Multiply(A,B);
                    MultiplyLowHigh[A][B] = (ushort)Multiply(A,B*256);
                    MultiplyHighLow[A][B] = (ushort)Multiply(A*256,B);
                    MultiplyHighHigh[A][B] = (ushort)Multiply(A*256,B*256);
                }
            }
        }
		
        public override void Process(byte[] source, byte[] dest, int factor, int length)
        {
            // The factor is split into its low and high byte, so only its lower 16 bits are used.
            ushort[] MultiplyA = MultiplyLowLow[factor & 0xFF];
            ushort[] MultiplyB = MultiplyLowHigh[factor & 0xFF];
            ushort[] MultiplyC = MultiplyHighLow[(factor >> 8) & 0xFF];
            ushort[] MultiplyD = MultiplyHighHigh[(factor >> 8) & 0xFF];

            ushort[] PartialsHigh= new ushort[256];
            ushort[] PartialsLow = new ushort[256];
            // By distributivity, factor*x = lo*x XOR hi*256*x. So PartialsHigh[x] is the factor
            // times a source low byte x, and PartialsLow[x] is the factor times x*256 for a source
            // high byte.
            for(int x=0; x<256; x++)
            {
                PartialsHigh[x] = (ushort)(MultiplyA[x] ^ MultiplyC[x]);
                PartialsLow[x] = (ushort)(MultiplyB[x] ^ MultiplyD[x]);
            }

            // Each word is read low byte first and its product is XORed in, which is field
            // addition, so dest accumulates contributions from repeated calls. length must be even
            // and within both arrays.
            for(int offset=0; offset<length; offset+=2)
            {
                ushort product = (ushort)(PartialsHigh[source[offset+0]] ^ PartialsLow[source[offset+1]]);
                dest[offset+0] ^= (byte)product;
                dest[offset+1] ^= (byte)(product >> 8);
            }
        }

        public override void SubtractMultipleFromRow(ushort[] srcRow, ushort[] dstRow, int width, int value)
        {
            // value is replaced by its log once, so each element costs two lookups. Zero elements
            // are skipped because their product is zero.
            value = LogTable[value];
            for(int i=0; i < width; i++)
            {
                ushort x = srcRow[i];
                if (x != 0)
                {
                    x = InverseLogTable[LogTable[x] + value];
                    dstRow[i] ^= x;
                }
            }
        }

        public override void DivideRowBy(ushort[] row, int width, int value)
        {
            // Division adds 65535 minus log value. For value 1 the offset is 65535, and the
            // table's period leaves each element unchanged.
            value = -LogTable[value] + (NW-1);
            for(int i=0; i<width; i++)
            {
                int origValue = row[i];
                if (origValue != 0)
                    row[i] = InverseLogTable[LogTable[origValue] + value];
            }
        }
    }
}
