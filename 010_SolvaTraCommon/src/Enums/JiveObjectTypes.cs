/*
 * String constants for Jive API object type names, all prefixed with jive:.
 */
namespace SolvaTra.Common.Enums
{
	//
	// Summary:
	//     The object types for Jive API
	public static class JiveObjectTypes
	{
		/// <summary>
		/// Being const, these values are compiled into calling assemblies, so any change needs
		/// those rebuilt.
		/// </summary>
		public const string Document = "jive:document";
		public const string Discussion = "jive:discussion";
		public const string DirectMessage = "jive:dm";
		public const string Announcement = "jive:announcement";
		public const string StatusUpdate = "jive:update";
		public const string Poll = "jive:poll";
	}
}
