namespace NntpApp.nntp.update
{
	/**
	 * The build of the program that runs, sent with the update check
	 */
	public enum ProgramVariant
	{
		Windows,
		OSX_Universal,
		OSX_i386,
		OSX_PPC,
		Linux,
		Full
	}
}
