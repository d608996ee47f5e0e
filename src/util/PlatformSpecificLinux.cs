/*
 * Describes the Linux platform: it reports Linux and Unix, RAR support and the Linux program
 * variant, has no setup file extension, and its InstallSetup does nothing.
 */
using NntpApp.nntp.update;

namespace NntpApp.util {
public class PlatformSpecificLinux : PlatformSpecific {
	public override string Name {
		get { return "Linux"; }
	}

	public override bool IsLinux {
		get { return true; }
	}

	public override bool IsUnix {
		get { return true; }
	}

	public override bool IsRarSupport {
		get { return true; }
	}

	public override ProgramVariant GetProgramVariant() {
		return ProgramVariant.Linux;
	}

	public override string GetSetupFileExtension() {
		return null;
	}

	public override void InstallSetup(string setupPath) {
	}
}
}
