/*
 * Content operations for one Jive server. Some members return results directly, while others
 * deliver a JsonObject or an Exception to a callback. Items are identified in several ways: a
 * string id with an int type, an int type id with a long id, a JiveObjectId, or a URI.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Interfaces.Services
{
	public interface IContentService
	{
		bool IsCommentAttachmentsAllowed(int typeId);

		/// <summary>
		/// Runs synchronously and returns participant ids as JiveObjectId values.
		/// </summary>
		JiveObjectId[] ShareItem(string itemId, int itemType, string browseId, string message, JiveObjectId[] participantIds);

		/// <summary>
		/// Also synchronous; it takes participants as any enumerable rather than an array.
		/// </summary>
		JiveObjectId[] CheckItemVisibilityForSharing(string itemId, int itemType, IEnumerable<JiveObjectId> participantIds);

		/// <summary>
		/// The operation handle lets the caller follow progress or cancel the creation.
		/// </summary>
		JiveObjectId CreateItem(BaseItemProperties discussionProperties, IOperationHandle operationHandle);
		IEnumerable<JiveDiscussionInfo> GetDiscussionByMessageId(string messageId);
		/// <summary>
		/// The optional handle defaults to null, so callers may omit it.
		/// </summary>
		void GetItemPreviewData(int typeId, long itemId, bool increaseViewCount, bool markAsRead, Action<JsonObject, Exception> callback, IOperationHandle operationHandle = null);

		void SendDirectMessage(JiveObjectId[] participantIds, string message);
		bool IsMentionsSuppported();

		void PostStatusUpdate(string statusMessage, JiveContainer place);

		/// <summary>
		/// The like flag chooses between liking and unliking; only an Exception comes back.
		/// </summary>
		void LikeObject(int typeId, long itemId, bool like, Action<Exception> callback);

		void GetUsersLiked(int typeId, long itemId, Action<JsonObject, Exception> callback);

		void StopActivity(int typeId, long itemId, Action<Exception> callback);

		/// <summary>
		/// Unlike the other item calls, this identifies the type by a string.
		/// </summary>
		void MarkAnswer(long itemId, string type, bool mark, Action<Exception> callback);

		/// <summary>
		/// This identifies the item by URI; the optional handle defaults to null.
		/// </summary>
		void MarkItemAsRead(string uri, bool read, Action<Exception> callback, IOperationHandle operationHandle = null);

		/// <summary>
		/// Share targets are user ids as longs, and the url is passed through with the note.
		/// </summary>
		void CreateOutcome(JiveObjectId jiveId, bool isComment, OutcomeTypes outcomeType, string note, long[] shareUserIds, string shareNote, string url, Action<Exception> callback);

		/// <summary>
		/// This starts from an existing outcome id and takes no JiveObjectId or url.
		/// </summary>
		void CreateOutcomeSuccessor(long outcomeId, OutcomeTypes outcomeType, string note, long[] shareUserIds, string shareNote, Action<Exception> callback);

		void UpdateOutcomeParticipants(long outcomeId, long[] shareUserIds, Action<Exception> callback);

		void RemoveOutcome(long outcomeId, Action<Exception> callback);

		/// <summary>
		/// This call returns nothing and has no callback; the handle is optional.
		/// </summary>
		void UpdateDiscussionCategoriesTags(JiveObjectId jiveObjectId, JiveCategory[] categories, string[] Tags, IOperationHandle operationHandle = null);

	}
}
