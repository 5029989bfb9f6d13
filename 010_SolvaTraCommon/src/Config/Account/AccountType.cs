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
		ProductiveService,
		OpenCalendar
	}
}
