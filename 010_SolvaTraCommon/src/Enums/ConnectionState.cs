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
		NotSupported
	}
}
