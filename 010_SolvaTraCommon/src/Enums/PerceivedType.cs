/*
 * Broad file content categories; Unknown is zero, the default value.
 */
namespace SolvaTra.Common.Enums
{
	public enum PerceivedType
	{
		Unknown,
		Image,
		Text,
		Video,
	}
}
