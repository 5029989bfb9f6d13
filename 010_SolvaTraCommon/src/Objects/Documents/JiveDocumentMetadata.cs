/*
 * Holds one document's metadata as a set of properties that the constructor fills from its
 * arguments. Every property except BrowseId has a private setter, so outside code can only change
 * BrowseId after construction. The arrays and objects passed in are kept by reference and not
 * copied, so later changes to a caller's array show through this object.
 */
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects.Documents
{
	public sealed class JiveDocumentMetadata
	{
		/// <summary>
		/// Parameters map to properties by meaning, not by name: metadataGenerateDate becomes
		/// GenerateTime, objecType becomes ObjectType and commentNowAllowed becomes
		/// CommentNotAllowed. The argument order also differs from the property order below, so
		/// check positions carefully when adding or passing a parameter.
		/// </summary>
		public JiveDocumentMetadata(string providerId, int documentId, int objecType, long browseId,
			string title, string fileName, string uri, string descriptionHtml, bool isExternalVisible,
			Outcome[] outcomes, OutcomeTypes[] possibleOutcomes, JiveContainer container,
			IJiveCollaborationInfo permissions, System.DateTime metadataGenerateDate, JiveVersionInfo latestVersion,
			int likesCount, bool userLiked, bool likeNotAllowed, bool likeDisabled, int commentsCount, bool commentNowAllowed,
			int versionsCount,
			JiveTag[] tags, JiveCategory[] categories, bool shareAllowed, bool canEditDocument, bool canEditPolicies, JiveRatingData ratingData)
		{
			// No argument is checked, so null strings, arrays, container, permissions, version or
			// rating data are stored as given and must be handled by readers.
			ProviderId = providerId;
			DocumentId = documentId;
			ObjectType = objecType;
			BrowseId = browseId;
			Title = title;
			FileName = fileName;
			Uri = uri;
			DescriptionHtml = descriptionHtml;
			IsExternalVisible = isExternalVisible;
			Outcomes = outcomes;
			PossibleOutcomes = possibleOutcomes;
			Container = container;
			Permissions = permissions;
			GenerateTime = metadataGenerateDate;
			LatestVersion = latestVersion;
			LikesCount = likesCount;
			UserLiked = userLiked;
			LikeNotAllowed = likeNotAllowed;
			LikeDisabled = likeDisabled;
			CommentsCount = commentsCount;
			CommentNotAllowed = commentNowAllowed;
			VersionsCount = versionsCount;
			Tags = tags;
			Categories = categories;
			ShareAllowed = shareAllowed;
			CanEditDocument = canEditDocument;
			CanEditPolicies = canEditPolicies;
			RatingData = ratingData;
		}

		public int DocumentId { get; private set; }
		public string ProviderId { get; private set; }
		public int ObjectType { get; private set; }
		/// <summary>
		/// BrowseId is the only property with a public setter, so it can be reassigned after
		/// construction while everything else stays as the constructor left it.
		/// </summary>
		public long BrowseId { get; set; }
		public string Title { get; private set; }
		public string FileName { get; private set; }
		public string Uri { get; private set; }
		public JiveCategory[] Categories { get; private set; }
		public JiveContainer Container { get; private set; }
		public string DescriptionHtml { get; private set; }
		public JiveTag[] Tags { get; private set; }
		public IJiveCollaborationInfo Permissions { get; private set; }
		public System.DateTime GenerateTime { get; private set; }

		public bool IsExternalVisible { get; private set; }

		public Outcome[] Outcomes { get; private set; }
		public OutcomeTypes[] PossibleOutcomes { get; private set; }

		public JiveVersionInfo LatestVersion { get; private set; }

		public int CommentsCount { get; private set; }

		public int LikesCount { get; private set; }
		public bool UserLiked { get; private set; }
		/// <summary>
		/// These three flags are phrased negatively: true means the action is barred or switched
		/// off. LikeNotAllowed and LikeDisabled are kept as separate values.
		/// </summary>
		public bool CommentNotAllowed { get; private set; }
		public bool LikeNotAllowed { get; private set; }
		public bool LikeDisabled { get; private set; }

		public int VersionsCount { get; private set; }

		public bool ShareAllowed { get; private set; }

		public bool CanEditDocument { get; private set; }

		public bool CanEditPolicies { get; private set; }

		public JiveRatingData RatingData { get; private set; }
	}
}
