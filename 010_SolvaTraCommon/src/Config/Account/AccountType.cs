namespace SolvaTra.Common.Config.Account
{
	/// <summary>
	/// Kinds of account a user can configure.
	/// </summary>
	public enum AccountType
	{
		Jive,
		Twitter,
		Facebook,
		LinkedIn,
		Producteev,
		// The accounts dialog (012) names the Jive and Producteev kinds by their product names.
		ProductiveService = Jive,
		OpenCalendar = Producteev
	}
}
