/*
 * Extends the creation request with details of a converted mail: recipients, message id,
 * attachments for a comment and the mail split into threads.
 */
using System.Collections.Generic;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Objects
{
	public class ConvertedDiscussionProperties : CreateItemProperties
	{
		public string ConvertedMailGuid { get; set; }

		/// <summary>
		/// The setter is private, so PopulatedSplittedEmail is the only way to fill this; it stays
		/// null until that is called.
		/// </summary>
		public virtual IList<EmailThread> SplittedEmail { get; private set; }

		public virtual Contact[] Recipients { get; set; }

		public virtual string MessageId { get; set; }

		public bool NotifyRecipients { get; set; }

		public virtual SolvaTraAttachment[] CommentAttachments { get; set; }

		public void PopulatedSplittedEmail(IList<EmailThread> list)
		{
			// Stores the caller's list reference itself, so later changes to that list show
			// through here.
			this.SplittedEmail = list;
		}
	}
}
