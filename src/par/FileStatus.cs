namespace NntpApp.par
{
	/// <summary>
	/// State of one file of a verify set. Completed is another name of Complete.
	/// </summary>
	public enum FileStatus
	{
		None,
		Server,
		Missing,
		PartMissing,
		Incomplete,
		Complete,
		Completed = Complete,
		Repaired,
		Renamed,
		Local
	}
}
