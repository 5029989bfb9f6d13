/*
 * Adds discussion creation options to the shared item fields, with two helpers that test whether
 * categories or tags are present.
 */
using System.Linq;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects
{
	public class CreateItemProperties : BaseItemProperties
	{
		public bool MarkAsQuestion { get; set; }

		public DiscussionVisibilityTypes VisibilityType { get; set; }

		public JiveObjectId[] RecipientIds { get; set; }

		public virtual JiveObjectId FolderId { get; set; }

		public JiveCategory[] Categories { get; set; }

		public string[] Tags { get; set; }

		public bool HasCategories
		{
			// False for both a null and an empty array, so callers need no separate null check.
			get { return this.Categories != null && this.Categories.Any(); }
		}

		public bool HasTags
		{
			// Same rule as HasCategories: null or zero tags both give false.
			get { return this.Tags != null && this.Tags.Any(); }
		}
	}
}
