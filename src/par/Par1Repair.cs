using System;

namespace NntpApp.par
{
	/// <summary>
	/// PAR1 repair over GF(2^8): every recoverable file is one input slice, padded with zeros to
	/// the size of the largest; parity volume v holds the sum of (i+1)^(v-1) * F(i), so volume 1
	/// is the XOR of the files.
	/// </summary>
	public class Par1Repair : ParRepair
	{
		private GaloisMath g = GaloisMath.G8;
		private MD5Hash setID;

		public Par1Repair(string parFile) : base(parFile)
		{
		}

		protected override void ReadParFile(string path)
		{
			if (!Par2Util.IsPar1File(path))
				return;
			Par1File par = Par1Reader.ReadFile(path, Progress);
			if (par == null || (setID != null && par.RecoverySetID != setID))
				return;
			setID = par.RecoverySetID;
			if (files.Count == 0)
			{
				foreach (FileDescription desc in par.FileDescriptions)
				{
					if (desc.IsRecoverable)
						sliceSize = Math.Max(sliceSize, desc.FileLength);
				}
				foreach (FileDescription desc in par.FileDescriptions)
					AddFile(desc);
			}
			if (par.IsData)
				AddRecovery(path, par.DataOffset, par.VolumeNumber);
		}

		protected override int Coefficient(int input, int exponent)
		{
			return g.InverseLog(g.Log(input + 1) * (exponent - 1) % 255);
		}

		protected override void MultiplyAdd(byte[] source, byte[] dest, int factor, int length)
		{
			byte[] product = new byte[256];
			for (int b = 0; b < 256; b++)
				product[b] = (byte)g.Multiply(factor, b);
			for (int i = 0; i < length; i++)
				dest[i] ^= product[source[i]];
		}

		protected override void SubtractMultipleFromRow(ushort[] srcRow, ushort[] dstRow, int width, int value)
		{
			for (int i = 0; i < width; i++)
				dstRow[i] ^= (ushort)g.Multiply(srcRow[i], value);
		}

		protected override void DivideRowBy(ushort[] row, int width, int value)
		{
			for (int i = 0; i < width; i++)
				row[i] = (ushort)g.Divide(row[i], value);
		}
	}
}
