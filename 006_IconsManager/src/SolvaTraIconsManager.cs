/*
 * Maps domain objects, file names, Office file types, logo sizes and fixed UI actions to images
 * read from manifest resources of this assembly. GetImage dispatches each object by runtime type
 * to virtual per-kind methods that subclasses override, and leaves service providers to an
 * abstract method. Resource images come from GetImageFromResourceFile, which tags each bitmap with
 * its resource name. AddImageToImageList uses that tag as the key, so an ImageList holds one entry
 * per resource. Missing resources and failed loads give null instead of throwing.
 */
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace IconsManager
{
    public abstract partial class SolvaTraIconsManager : ISolvaTraIconsManager
    {
        #region Constants
        private const string COLLABORATOR_IMAGE = "user.ico";
        private const string REFRESH_IMAGE = "refresh.png";
        private const string FOLDER_IMAGE = "folder.png";
        private const string USER_IMAGE = "user.ico";
        private const string DOC_IMAGE_NAME = "UnconvertedDOC.jpg";
        private const string XLS_IMAGE_NAME = "UnconvertedXLS.jpg";
        private const string PPT_IMAGE_NAME = "UnconvertedPPT.jpg";
        private const string DASHBOARD_IMAGE = "dashboard.gif";

        private const string COMMENTS_IMAGE = "comments.gif";        
        private const string COMMENT_ADD_IMAGE = "comment_add_16x16.png";
        private const string COMMENT_EDIT_DASHBOARD = "db_edit_16x16.png";
        private const string COMMENT_PARENT_IMAGE = "parent_comment_reply.png";
        private const string COMMENT_EDIT = "comment_edit_16x16.png";
        private const string COMMENT_DELETE_IMAGE = "comment_delete_16x16.png";
        #endregion

        /// <summary>
        /// Static, so it works without a manager instance. The extension is compared in upper case,
        /// so "Report.DocX" gives ".DOCX" and the unconverted DOC image. Other extensions fall back
        /// to the shell's small system icon. A null name or any exception gives null.
        /// </summary>
        public static Image GetIconForFileName(string fileName)
        {
            try
            {
                // The parameter is reused to hold only the extension, dot included.
                fileName = Path.GetExtension(fileName);
                if (fileName != null)
                {
                    switch (fileName.ToUpper())
                    {
                        case ".DOC":
                        case ".DOCX":
                            return GetImageFromResourceFile(DOC_IMAGE_NAME);
                        case ".XLS":
                        case ".XLSX":
                            return GetImageFromResourceFile(XLS_IMAGE_NAME);
                        case ".PPT":
                        case ".PPTX":
                            return GetImageFromResourceFile(PPT_IMAGE_NAME);
                    }

                    var systemIcon = CommonFilesIcons.IconFromExtensionShell(fileName, CommonFilesIcons.SystemIconSize.Small);

                    if (systemIcon != null)
                    {
                        // Bitmaps from the shell path carry no Tag, unlike resource images.
                        return systemIcon.ToBitmap();
                    }
                }

                return null;
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each image property loads again on every read, so repeated reads return separate Bitmap
        /// objects.
        /// </summary>
        public virtual Image LoadingImage
        {
            get
            {
                return GetImageFromResourceFile(LOADING_IMAGE);
            }
        }

        public virtual Image DashboardImage
        {
            get
            {
                return GetImageFromResourceFile(DASHBOARD_IMAGE);
            }
        }

        public virtual Image CommentsImage
        {
            get 
            { 
                return GetImageFromResourceFile(COMMENTS_IMAGE); 
            }
        }

        public virtual Image CommentReplyImage
        {
            get
            {
                return GetImageFromResourceFile(COMMENT_ADD_IMAGE);
            }
        }

        public virtual System.Drawing.Image CommentEditImage
        {
            get
            {
                return GetImageFromResourceFile(COMMENT_EDIT);
            }
        }

        public virtual System.Drawing.Image CommentDeleteImage
        {
            get
            {
                return GetImageFromResourceFile(COMMENT_DELETE_IMAGE);
            }
        }
        public virtual System.Drawing.Image DashboardItemEditImage
        {
            get
            {
                return GetImageFromResourceFile(COMMENT_EDIT_DASHBOARD);
            }
        }
        public virtual Image CommentParentCommentImage
        {
            get
            {
                return GetImageFromResourceFile(COMMENT_PARENT_IMAGE);
            }
        }

        /// <summary>
        /// The base gives no workspace image; subclasses may override it.
        /// </summary>
        public virtual Image WorkspaceImage
        {
            get { return null; }
        }

        public virtual Image UserImage
        {
            get
            {
                return GetImageFromResourceFile(USER_IMAGE);
            }
        }

        public virtual Image DefaultAvatarImage
        {
            get { return null; }
        }

        public virtual Image FolderSyncOnline
        {
            get
            {
                return GetImageFromResourceFile(SOLVATRA_FOLDER_IMAGE);
            }
        }

        public virtual Image FolderSyncSyncing
        {
            get
            {
                return GetImageFromResourceFile(SOLVATRA_FOLDER_IMAGE_SYNC);
            }
        }

        /// <summary>
        /// Only the three LogoType values shown are mapped; any other value returns null.
        /// </summary>
        public virtual Image GetImageLogo(LogoType size)
        {
            switch (size) {
                case LogoType.Logo20:
                    return GetImageFromResourceFile(LOGO_20);
                case LogoType.Logo32:
                    return GetImageFromResourceFile(LOGO_32);
                case LogoType.Logo:
                    return GetImageFromResourceFile(LOGO);
            }
            return null;
        }

        /// <summary>
        /// Each element goes through the single-object overload in order, so the result has the
        /// same length, with null wherever no icon applies.
        /// </summary>
        public Image[] GetImage(ISolvaTraObject[] solvaTraObjects)
        {
            return solvaTraObjects.Select(os => GetImage(os)).ToArray<Image>();
        }

        /// <summary>
        /// The checks run in this order, so an object matching several types gets the first
        /// matching branch. Collaborators always get the user image because GetUserImage is private
        /// and not virtual. A null or unmatched object returns null.
        /// </summary>
        public virtual Image GetImage(ISolvaTraObject solvaTraObject)
        {
            if (solvaTraObject is SolvaTraFileMetadata)
                return GetIconForFileMetadata((SolvaTraFileMetadata)solvaTraObject);
            if (solvaTraObject is SolvaTraCollaborator)
                return GetUserImage();
            if (solvaTraObject is SolvaTraFolder)
                return GetIconForFolder((SolvaTraFolder)solvaTraObject);
            if (solvaTraObject is ISolvaTraServiceProvider)
                return GetIconForServiceProvider((ISolvaTraServiceProvider)solvaTraObject);
            if (solvaTraObject is SolvaTraWorkspace)
                return GetIconForWorkspace((SolvaTraWorkspace)solvaTraObject);

            return  null;
        }

        /// <summary>
        /// GetImage reaches this for workspaces unless a subclass overrides it.
        /// </summary>
        public virtual Image GetIconForWorkspace(SolvaTraWorkspace solvaTraWorkspace)
        {
            throw new NotImplementedException("This icon manager doesn't provide icons for workspaces.");
        }

        public virtual Image GetIconForFolder(SolvaTraFolder folder)
        {
            return GetImageFromResourceFile(FOLDER_IMAGE);
        }

        /// <summary>
        /// There is no null check, so a null argument throws when FileType is read.
        /// </summary>
        public virtual Image GetIconForFileMetadata(SolvaTraFileMetadata fileMetadata)
        {
            return GetIconForFileType(fileMetadata.FileType);
        }

        public virtual Image GetIconForFileType(OfficeFileType fileType)
        {
            switch (fileType)
            {
                case OfficeFileType.Word97:
                case OfficeFileType.Word2007:
                    return GetImageFromResourceFile(DOC_IMAGE_NAME);
                case OfficeFileType.Excel97:
                case OfficeFileType.Excel2007:
                case OfficeFileType.OldExcel5:
                    return GetImageFromResourceFile(XLS_IMAGE_NAME);
                case OfficeFileType.PowerPoint2007:
                case OfficeFileType.PowerPoint97:
                    return GetImageFromResourceFile(PPT_IMAGE_NAME);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The key is the image's Tag, which GetImageFromResourceFile sets to the resource name.
        /// Images from the same resource therefore share one list entry, and later copies are not
        /// added. The returned key can serve as an ImageKey. A null image or list returns an empty
        /// string.
        /// </summary>
        public string AddImageToImageList(ISolvaTraObject solvaTraObject, ImageList imageList)
        {
            var image = GetImage(solvaTraObject);

            if (image == null || imageList == null)
            {
                return string.Empty;
            }

            if (!imageList.Images.ContainsKey(image.Tag.ToString()))
            {
                imageList.Images.Add(image.Tag.ToString(), image); // cache
            }

            return image.Tag.ToString();
        }

        /// <summary>
        /// Only the exact name "missing" is mapped, to warning.gif; every other name returns null.
        /// </summary>
        public Image GetImage(string iconName)
        {
            switch (iconName)
            {
                case "missing":
                    return GetImageFromResourceFile("warning.gif");
                default:
                    return null;
            }
        }

        /// <summary>
        /// The base returns null for every IconType.
        /// </summary>
        public virtual Image GetImage(IconType iconType)
        {
            return null;
        }

        /// <summary>
        /// Caches the same way as the object overload, so "missing" is stored and returned under
        /// the key "warning.gif".
        /// </summary>
        public string AddImageToImageList(string iconName, ImageList imageList)
        {
            var image = GetImage(iconName);

            if (image == null || imageList == null)
                return string.Empty;

            if (!imageList.Images.ContainsKey(image.Tag.ToString()))
            {
                imageList.Images.Add(image.Tag.ToString(), image); // cache
            }

            return image.Tag.ToString();
        }

        /// <summary>
        /// Each subclass must supply this; GetImage calls it for service providers.
        /// </summary>
        protected abstract Image GetIconForServiceProvider(ISolvaTraServiceProvider serviceProvider);

        #region Private Helpers
        /// <summary>
        /// The resource is looked up in the assembly this code runs in, under ICON_RESOURCE_PATH
        /// followed by imageName. A missing resource returns null without logging. A stream that
        /// fails to decode is logged and also returns null.
        /// </summary>
        protected static Image GetImageFromResourceFile(string imageName)
        {
            Image image = null;

            try
            {
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ICON_RESOURCE_PATH + imageName);

                if (stream == null) return image;

                var bitmap = new Bitmap(stream);
                // The Tag is imageName without the path prefix, and AddImageToImageList uses it as
                // the list key.
                bitmap.Tag = imageName;

                image = bitmap;
            }
            catch (Exception exception)
            {
                LoggerManager.Logger.Error("Failed GetImageFromResourceFile", exception);
            }

            return image;
        }

        /// <summary>
        /// Loads the same resource as the UserImage property but cannot be overridden.
        /// </summary>
        private static Image GetUserImage()
        {
            return GetImageFromResourceFile(USER_IMAGE);
        }
        #endregion
    }
}
