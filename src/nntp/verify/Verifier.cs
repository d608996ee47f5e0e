using System.Collections.Generic;

namespace NntpApp.nntp.verify
{
	/**
	 * Verifies files agains checksums stored in a verification file.
	 * Gathers info if a file is broken
	 */
	public abstract class Verifier
	{
		/**
		 * Reads info about files from the verification file
		 */
		abstract public List<VerifyFileInfo> GetFileInfos(string verifyFile);
	}
}
