/*
 * Values equal System.Net.SecurityProtocolType Tls11 (768) and Tls12 (3072), so casts keep their
 * meaning.
 */
namespace SolvaTra.Common.Enums
{
	public enum SolvaTraSecurityProtocolType
	{
		None = 0,
		TLS11 = 768,
		TLS12 = 3072
	}
}
