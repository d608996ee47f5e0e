namespace NntpApp.par
{
	/// <summary>
	/// GF(2^16) arithmetic of PAR2; PlatformSpecific picks a native implementation or the .NET one.
	/// </summary>
	public abstract class Par2Calc
	{
		public abstract string Name { get; }

		/// <summary>
		/// dest ^= factor * source, word by word (little endian), over length bytes.
		/// </summary>
		public abstract void Process(byte[] source, byte[] dest, int factor, int length);

		/// <summary>
		/// dstRow ^= value * srcRow.
		/// </summary>
		public abstract void SubtractMultipleFromRow(ushort[] srcRow, ushort[] dstRow, int width, int value);

		public abstract void DivideRowBy(ushort[] row, int width, int value);
	}
}
