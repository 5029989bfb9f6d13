using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects.Documents
{
    /// <summary>
    /// Who may see and who may edit a Jive document, with the codes Jive uses for it.
    /// </summary>
    public interface IJiveCollaborationInfo
    {
        bool IsExternalVisible { get; }
        string VisibilityCode { get; }
        string CollaborationCode { get; }
        JivePerson[] Viewers { get; }
        JivePerson[] Editors { get; }

        /// <summary>
        /// The same settings without the provider's own user among viewers and editors.
        /// </summary>
        IJiveCollaborationInfo FilterCurrentUser(IJiveServiceProvider provider);

        bool IsUserContainer { get; }
    }

    /// <summary>
    /// The reasons Jive gives for refusing to publish a document.
    /// </summary>
    public enum JivePublishValidateErrorCode
    {
        NO_CONTAINER_FOUND,
        NOT_AUTHORIZED_ACCESS_CONTAINER,
        NOT_AUTHORIZED_PUBLISH_DOCUMENT,
        DOCUMENT_WITH_SUBJECT_ALREADY_EXIT,
        CONTENT_TYPE_NOT_ALLOWED,
        FILE_SIZE_EXCEEDED_MAX,
        CATEGORY_ID_NOT_FOUND,
        POLICY_NOT_ALLOWED,
        EDITOR_ID_NOT_FOUND,
        VIEWER_ID_NOT_FOUND,
        SUBJECT_LENGTH_EXCEEDED_MAX,
        TAG_LENGTH_EXCEEDED_MAX,
        CATEGORY_NOT_MATCHING_CONTAINER,
        CATEGORIES_NOT_ALLOWED_IN_USER_CONTAINER,
        SUBJECT_EMPTY,
        DOCUMENT_NOT_FOUND,
        NOT_AUTHORIZED_UPDATE_DOCUMENT,
        EDITOR_ID_NOT_ALLOWED,
        NOT_AUTHORIZED_EDIT_POLICIES,
        FILE_UPLOAD_DISABLED,
        DOCUMENT_BEING_EDITED
    }
}
