namespace SolvaTra.Common.Enums
{
	public enum ConnectionState
	{
		/// <summary>
		/// The initial state, before any ping has completed.
		/// </summary>
		NotInitialized,
		Disconnected,
		NotAuthorized,
		Connected,
		NotSupported,
		// The accounts dialog (012) shows an account whose first ping is still out as connecting.
		Connecting = NotInitialized
	}
}
