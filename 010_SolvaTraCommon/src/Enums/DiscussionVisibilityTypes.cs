/*
 * Discussion visibility options; Place is zero, the default value.
 */
namespace SolvaTra.Common.Enums
{
	public enum DiscussionVisibilityTypes
	{
		Place,
		People,
		EntireCommunity
	}
}
