/*
 * Social data kinds without explicit values, so their numbers follow declaration order from zero
 * and shift on reordering.
 */
namespace SolvaTra.Common.Enums
{
	public enum SocialDataTypes
	{
		Info,
		UserFeed,
		UserFeedComment,
		Documents,
		DocumentsComment,
		Images,
		Video,
		Emails,
		Discussions,
		Contacts,
		Attachment,
		Blogs,
		BlogsComment,
		Polls,
		Appointment,
		Jive,
		ProducteevTask
	}
}
