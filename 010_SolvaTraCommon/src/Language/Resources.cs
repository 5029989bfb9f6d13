/*
 * Holds the texts as compile-time constants, so code in other assemblies copies the values in when
 * it is built; after changing one, those callers must be rebuilt to show it.
 */
namespace SolvaTra.Common.Language
{
    /// <summary>Texts of the folder tree's create and delete folder actions.</summary>
    public static class Resources
    {
        public const string CREATE_NEW_FOLDER = "Create new folder";
        public const string DELETE_FOLDER = "Delete folder";
        /// <summary>
        /// A format string: string.Format must supply one argument for {0}.
        /// </summary>
        public const string DELETE_FOLDER_QUESTION = "Delete the folder '{0}' and all it holds?";
        public const string ERROR_DELETING_FOLDER = "Error deleting the folder: {0}";
        public const string TITLE_CREATE_NEW_FOLDER = "Create new folder";
        public const string STATUS_CREATE_NEW_FOLDER = "Please enter the new folder name:";
        public const string CANNOT_CREATE_FOLDER = "Cannot create a folder at this location.";
        /// <summary>
        /// This text takes one argument, while CANNOT_CREATE_FOLDER and the ALREADY_EXIST text take
        /// none; keep the placeholder counts when editing.
        /// </summary>
        public const string CAN_NOT_CREATE_FOLDER = "Cannot create the folder. {0}";
        public const string CAN_NOT_CREATE_FOLDER_ALREADY_EXIST = "Cannot create the folder: a folder with this name already exists.";
        public const string CREATE_NEW_FOLDER_STATUS = "Creating the folder '{0}'...";
    }
}
