using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Sizes and kinds of provider logo.
    /// </summary>
    public enum LogoType
    {
        Small,
        Medium,
        Large,
        Warnings,
        Logo20,
        Logo32,
        Logo
    }

    /// <summary>
    /// Gives the images a provider shows for its objects (files, folders, workspaces) and logos.
    /// </summary>
    public interface ISolvaTraIconsManager
    {
        Image LoadingImage { get; }
        Image DashboardImage { get; }
        Image CommentsImage { get; }
        Image CommentReplyImage { get; }
        Image CommentEditImage { get; }
        Image CommentDeleteImage { get; }
        Image DashboardItemEditImage { get; }
        Image CommentParentCommentImage { get; }
        Image WorkspaceImage { get; }
        Image UserImage { get; }
        Image DefaultAvatarImage { get; }
        Image FolderSyncOnline { get; }
        Image FolderSyncSyncing { get; }

        Image GetImageLogo(LogoType size);
        Image GetImage(ISolvaTraObject solvaTraObject);
        Image[] GetImage(ISolvaTraObject[] solvaTraObjects);
        Image GetImage(string iconName);
        Image GetImage(IconType iconType);
        Image GetIconForWorkspace(SolvaTraWorkspace solvaTraWorkspace);
        Image GetIconForFolder(SolvaTraFolder folder);
        Image GetIconForFileMetadata(SolvaTraFileMetadata fileMetadata);
        Image GetIconForFileType(OfficeFileType fileType);

        /// <summary>
        /// Puts the object's image in the list (once) and returns its key.
        /// </summary>
        string AddImageToImageList(ISolvaTraObject solvaTraObject, ImageList imageList);
        string AddImageToImageList(string iconName, ImageList imageList);
    }
}
