namespace SolvaTra.Common.Config.Notifications
{
	/// <summary>
	/// Indicates the account type change, used in the AccountChanged event.
	/// </summary>
	public enum AccountChange
	{
		// Ordered by severity asc.
		Unchanged,
		/// <summary>
		/// Severity rises with value, so callers can take the larger of two changes as the combined
		/// change.
		/// </summary>
		Deleted,
		Modified,
		Added
	}
}
