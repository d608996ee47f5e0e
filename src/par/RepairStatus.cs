namespace NntpApp.par
{
	/// <summary>
	/// State of a PAR set: MissingFiles when the recovery data does not cover the missing slices,
	/// RepairNeeded when it does, Repairable when no slice is missing but files must be renamed or
	/// rewritten.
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
