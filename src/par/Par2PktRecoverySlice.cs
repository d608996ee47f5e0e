namespace NntpApp.par
{
	/// <summary>
	/// One recovery slice: its exponent, then the slice data, which is read from the file when a
	/// repair needs it.
	/// </summary>
	public class Par2PktRecoverySlice : Par2Packet
	{
		public int Exponent;

		public long DataOffset
		{
			get { return OffsetBody + 4; }
		}

		public override void Read(Par2Reader reader)
		{
			Exponent = reader.GetInt();
		}
	}
}
