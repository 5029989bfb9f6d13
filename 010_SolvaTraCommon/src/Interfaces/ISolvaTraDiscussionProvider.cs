using System.Collections.Generic;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Contract for a backend that hosts threaded discussions, addressed by string thread and
    /// message IDs.
    /// </summary>
    public interface ISolvaTraDiscussionProvider
    {
        /// <summary>
        /// Images and attachments are keyed by name with raw bytes as values; the same shape is
        /// returned by the image and attachment getters.
        /// </summary>
        SolvaTraDiscussionThread CreateDiscussion(SolvaTraFolder location, string subject, string body,
                                                  IDictionary<string, byte[]> images, IDictionary<string, byte[]> attachments);

        SolvaTraDiscussionThread GetDiscussionThread(string threadId);
        SolvaTraDiscussionMessage GetDiscussionMessage(string messageId);
        /// <summary>
        /// Only messages at or after minDateTime are asked for, so callers can poll a folder
        /// incrementally.
        /// </summary>
        SolvaTraDiscussionMessage[] GetDiscussionMessages(SolvaTraFolder folder, System.DateTime minDateTime);

        /// <summary>
        /// A reply targets a message ID, not a thread ID, so a reply can hang under any message in
        /// the thread.
        /// </summary>
        SolvaTraDiscussionMessage ReplyDiscussionMessage(string messageId, string subject, string body, 
                                                         IDictionary<string, byte[]> images, IDictionary<string, byte[]> attachments);

        Dictionary<string, byte[]> GetDiscussionMessageImages(string messageId);
        Dictionary<string, byte[]> GetDiscussionMessageAttachments(string messageId);

        /// <summary>
        /// Folder identifiers as plain strings, not SolvaTraFolder objects.
        /// </summary>
        string[] GetDefaultDiscussionFolders();

        /// <summary>
        /// Returns the URL for viewing the discussion thread root.
        /// </summary>
        /// <param name="messageId">ID of the message.</param>
        /// <returns>Returns the URL of the root of the discussion thread message.</returns>
        string GetDiscussionMessageUrl(string messageId);

        /// <summary>
        /// Returns the URL for viewing the root of the discussion,
        /// i.e. for the top thread message.
        /// </summary>
        /// <param name="threadId">ID of the thread we wish to view</param>
        /// <returns>Returns the URL of the root of the discussion thread message.</returns>
        string GetDiscussionThreadUrl(string threadId);
    }
}
