namespace LicensingCommon
{
	/// <summary>
	/// Common licensing constants
	/// </summary>
	public static class LicensingConstants
	{
		/// <summary> Annonymous user id </summary>
		public const int AnnonymousUserId = 0;

		/// <summary> Annonymous user name </summary>
		public const string AnnonymousUserName = @"Annonymous";
	}
}
