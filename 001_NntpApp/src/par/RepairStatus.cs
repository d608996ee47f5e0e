namespace NntpApp.par
{
	/// <summary>
	/// State of a PAR set: MissingFiles when the recovery data does not cover the missing slices,
	/// RepairNeeded when it does, Repairable when only renaming is needed.
	/// </summary>
	public enum RepairStatus
	{
		Before,
		MissingFiles,
		RepairNeeded,
		Repairable,
		RepairFailed,
		Repaired,
		Finished
	}
}
