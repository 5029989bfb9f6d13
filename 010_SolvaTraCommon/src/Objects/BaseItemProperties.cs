/*
 * Holds the content fields shared by item-creation and reply requests.
 */
namespace SolvaTra.Common.Objects
{
	public abstract class BaseItemProperties
	{
		public string Subject { get; set; }
		public string HtmlBody { get; set; }
		/// <summary>
		/// Virtual, so a subclass can override how attachments are stored or returned.
		/// </summary>
		public virtual SolvaTraAttachment[] Attachments { get; set; }
		public string ServiceProviderId { get; set; }
	}
}
