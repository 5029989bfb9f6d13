namespace SolvaTra.Common.Enums
{
// ReSharper disable InconsistentNaming
	//
	// Summary:
	//     Outcome types
	public enum OutcomeTypes
	{
		/// <summary>
		/// Numbering starts at 1, so 0 is not a valid outcome.
		/// </summary>
		Decision = 1,
		Final,
		NeedAction,
		Helpful,
		Resolved,
		Success,
		Outdated,
		Official,
		Reserved
	}
// ReSharper restore InconsistentNaming
}
