namespace NntpApp.nntp.server
{
	/// <summary>
	/// One posted part of a file listed by the server.
	/// </summary>
	public class ServerPart
	{
		public int PartNum;
		public string MessageID;
		public int Size;
	}
}
