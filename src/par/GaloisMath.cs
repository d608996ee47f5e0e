/*
 * Provides arithmetic in the finite fields of size 2^w for w of 4, 8 or 16, with one shared
 * instance per size; Multiply and Divide work through log and inverse-log tables built once by the
 * constructor.
 */
namespace NntpApp.par
{
	public class GaloisMath
	{
		public static GaloisMath G4 = new GaloisMath(4);
		public static GaloisMath G8 = new GaloisMath(8);
		public static GaloisMath G16 = new GaloisMath(16);
		private int w;
		private int NW;
		private int[] LogTable;
		private int[] InverseLogTable;
		public int WordSize
		{
			get
			{
				return w;
			}
		}
		private GaloisMath(int w)
		{
			this.w = w;
			NW = 1 << w;
			SetupLogTables(w);
		}
		public int InverseLog(int n)
		{
			return InverseLogTable[n];
		}
		public int Log(int n)
		{
			return LogTable[n];
		}
		public int Multiply(int a, int b)
		{
			// Galois Field Multplication of a and b
			if (a == 0 || b == 0)
				return 0;
			int c = LogTable[a] + LogTable[b];
			// InverseLogTable is filled only for exponents below NW - 1, so the sum wraps; with w
			// = 4, logs 10 + 9 = 19 become 4.
			if (c >= NW - 1)
				c -= NW - 1;
			return InverseLogTable[c];
		}
		public int Divide(int a, int b)
		{
			// Galois Field Division of a / b
			if (a == 0)
				return 0;
			if (b == 0)
				return -1;
			int c = LogTable[a] - LogTable[b];
			if (c < 0)
				c += (NW - 1);
			return InverseLogTable[c];
		}
		private void SetupLogTables(int w)
		{
			// initialize Log/Inverse Log Tables
			int base_;
			base_ = 0;
			if (w == 4)
				base_ = 19;
			if (w == 8)
				base_ = 285;
			if (w == 16)
				base_ = 69643;
			int max = 1 << w;
			LogTable = new int[max];
			InverseLogTable = new int[max];
			int lfsr = 1;
			for (int i = 0; i < max - 1; i++)
			{
				LogTable[lfsr] = i;
				InverseLogTable[i] = lfsr;
				lfsr <<= 1;
				// When the shift carries into bit w, XOR with base_ clears that bit again, since
				// each base_ has it set.
				if ((lfsr & max) != 0)
					lfsr ^= base_;
			}
		}
	}
}
