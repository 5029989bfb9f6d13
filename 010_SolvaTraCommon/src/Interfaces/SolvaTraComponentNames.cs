/*
 * A struct used only to hold string constants. Each constant's value equals its own name, for
 * example TasksSync is "TasksSync", so the stored text always matches the identifier.
 */
namespace SolvaTra.Common.Interfaces
{
    public struct SolvaTraComponentNames
    {
        public const string TasksSync = "TasksSync";
        public const string ContactsSync = "ContactsSync";
        public const string DocumentsSync = "DocumentsSync";
        public const string DiscussionSync = "DiscussionSync";
        public const string SocialBar = "SocialBar";

        public const string Sync = "Sync";

        public const string EmailAttachments = "EmailAttachments";

        public const string ItemContextMenu = "ItemContextMenu";

        public const string FolderContextMenu = "FolderContextMenu";

    }
}
