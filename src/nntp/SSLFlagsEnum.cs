using System;

namespace NntpApp.nntp {
	/// <summary>
	/// Certificate errors a news server address accepts on an implicit TLS connection.
	/// </summary>
	[Flags]
	public enum SSLFlagsEnum {
		None = 0,
		IgnoreName = 1,
		IgnoreRoot = 2,
		IgnoreAllErrors = 4
	}
}
