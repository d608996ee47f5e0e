/*
 * Reads a creator packet's whole body as an ASCII string and appends it to the packet's text form.
 */
namespace NntpApp.par
{
	public class Par2PktCreator : Par2Packet
	{
		public string Creator;
		public override void Read(Par2Reader reader)
		{
			this.Creator = reader.GetAsciiString((int)this.LengthBody);
		}
		public override string ToString()
		{
			return base.ToString() + ", creator=" + this.Creator;
		}
	}
}
