namespace SolvaTra.Common.Config.Account
{
	/// <summary>
	/// This is the authentication that the Jive server report supporting.
	/// </summary>
	public enum WindowsAuthenticationType
	{
		/// <summary>
		/// Values are fixed explicitly, so they stay stable if stored.
		/// </summary>
		Automatic		= 0,
		Negotiate		= 1,
		Kerberos		= 2,
		NTLM			= 3
	}
}
