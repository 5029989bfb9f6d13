/*
 * Holds the fixed English texts for the folder commands, the create-folder prompt with its
 * progress and error messages, the delete warning and the member panels.
 */
namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    /// <summary>Texts of the VelnoDor folder nodes and member panels.</summary>
    internal static class Resources
    {
        public const string CreateNewFolder = "Create new folder";
        public const string DeleteFolder = "Delete folder";
        public const string ViewMemebersMsg = "View members";
        public const string CreateFolderWfTitle = "Create folder";
        public const string CreateFolderWfMsg = "Please enter new folder name:";
        /// <summary>
        /// The texts with {0} are composite format strings that take one argument. For example,
        /// string.Format(CreateFolderOperationMsg, "Plans") gives 'Creating folder Plans...'.
        /// </summary>
        public const string CreateFolderOperationMsg = "Creating folder {0}...";
        public const string ErrFailedToCreateNameFolder = "Failed to create the folder: {0}";
        public const string ErrFailedToCreateFolder = "Failed to create the folder.";
        public const string DeleteFolderWrnMsg = "Delete the folder '{0}' and all it holds?";
        public const string DeleteFolderOperationMsg = "Deleting folder {0}...";
        public const string ErrSavingChanges = "Error saving changes: {0}";
        public const string ViewMembersLabel = "View members";
        /// <summary>
        /// Shown in place of a member list when the workspace has no other members.
        /// </summary>
        public const string NoMembersMsg = "This workspace has no other members yet. Invite users to share your documents with them.";
    }
}
