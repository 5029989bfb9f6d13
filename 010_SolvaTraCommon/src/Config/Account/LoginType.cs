/*
 * Ways an account signs in; Unknown is zero, the default value.
 */
namespace SolvaTra.Common.Config.Account
{
	public enum LoginType
	{
		Unknown = 0,
		Basic,
		SessionBased,
		OAuth,
		OAuth10A,
		OAuth20,
		WindowsAuthentication,
		Anonymous,
		BrowserFallback
	}
}
