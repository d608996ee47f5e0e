namespace NntpApp.nntp.config {
	/// <summary>A tab of the main window that names the settings page the Settings button opens.</summary>
	public interface IConfigTargetTab {
		ConfigTarget GetConfigTarget();
	} //interface
} //namespace
