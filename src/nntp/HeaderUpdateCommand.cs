namespace NntpApp.nntp {
	/// <summary>
	/// What the header download of a newsgroup is doing (see SpoolMaintenance).
	/// </summary>
	public enum HeaderUpdateCommand {
		Idle, Update, UpdateManual, UpdateAll
	}
}
