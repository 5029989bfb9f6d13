/*
 * Supplies the icons and logos for one service provider by loading bitmaps embedded in this
 * assembly, chosen by file type, folder state or logo size. Every image goes through
 * GetSkinnedImage, which builds a resource name from the runtime type's namespace and returns a
 * new Bitmap on each call. Only GetImageLogo keeps its results, in the _logos dictionary. A
 * missing resource surfaces as InvalidOperationException rather than as a null image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IconsManager;
using SolvaTra.Common.Config;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.IconManager
{
    public class VelnoDorIconManager : SolvaTraIconsManager
    {
        /// <summary>
        /// Cache for GetImageLogo, keyed by LogoType; this class fills it lazily and never replaces
        /// or removes an entry.
        /// </summary>
        private readonly Dictionary<LogoType, Image> _logos;



        public VelnoDorIconManager()
        {
            _logos = new Dictionary<LogoType, Image>();
        }



        /// <summary>
        /// Each access of these properties loads a fresh Bitmap from the embedded resources, so a
        /// caller that reads one repeatedly gets distinct instances.
        /// </summary>
        public override Image WorkspaceImage
        {
            get { return GetSkinnedImage("WorkSpaceIcon"); }
        }

        public override Image DefaultAvatarImage
        {
            get { return GetSkinnedImage("defaultAvatar"); }
        }

        public Image FavoriteImage
        {
            get { return GetSkinnedImage("FavoriteIcon"); }
        }

        public Image RecentDocsImage
        {
            get { return GetSkinnedImage("RecentDocumentsIcon"); }
        }

        public Image DocumentInfoGroupIcon
        {
            get { return GetSkinnedImage("DocumentInformationGroupIcon"); }
        }

        public Image EditorsIcon
        {
            get { return GetSkinnedImage("EditorsIcon"); }
        }

        public Image SubscribersIcon
        {
            get { return GetSkinnedImage("SubscribersIcon"); }
        }

        public Image MoreInFolderIcon
        {
            get { return GetSkinnedImage("MoreInFolderIcon"); }
        }



        public override Image GetImageLogo(LogoType size)
        {
            // Logos are cached per size after the first load and the same Image instance is
            // returned afterwards; the popup's Warnings logo is the small one. Any other LogoType
            // adds nothing and the indexer then throws KeyNotFoundException.
            if (!_logos.ContainsKey(size))
            {
                switch (size)
                {
                    case LogoType.Warnings:
                    // Warnings uses the same small resource but is cached under its own key, so it
                    // gets a separate Bitmap from Small.
                    case LogoType.Small:
                        _logos.Add(size, GetSkinnedImage("Small_CDLogo"));
                        break;
                    case LogoType.Medium:
                        _logos.Add(size, GetSkinnedImage("Medium_CDLogo"));
                        break;
                    case LogoType.Large:
                        _logos.Add(size, GetSkinnedImage("Large_CDLogo"));
                        break;
                }
            }

            return _logos[size];
        }

        public override Image GetIconForFileMetadata(SolvaTraFileMetadata fileMetadata)
        {
            // The flag is true only when the attribute exists and its string form parses as a
            // boolean, such as "True" or "false"; any other text makes bool.Parse throw
            // FormatException, and a null value throws on ToString.
            bool isUpdate = fileMetadata.Attributes.ContainsKey("IsUpdateAvailable") && bool.Parse(fileMetadata.Attributes["IsUpdateAvailable"].ToString());
            switch (fileMetadata.FileType)
            {

                case OfficeFileType.WordDocument:
                case OfficeFileType.WordDocument2007:

                    if (!isUpdate)
                        return GetSkinnedImage("word");
                    
                    return GetSkinnedImage("wordUpdate");

                case OfficeFileType.Excel:
                case OfficeFileType.Excel2007:
                case OfficeFileType.Excel2007Macro:
                    if (!isUpdate)
                        return GetSkinnedImage("excel");
                    
                    return GetSkinnedImage("excelUpdate");
                    

                case OfficeFileType.PowerPoint:
                case OfficeFileType.PowerPoint2007:
                    if (!isUpdate)
                        return GetSkinnedImage("powerPoint");
                    
                    return GetSkinnedImage("powerPointUpdate");

                // Every file type not listed above falls back to the base manager's icon.
                default:
                    return base.GetIconForFileMetadata(fileMetadata);
            }
        }

        public override Image GetIconForFolder(SolvaTraFolder folder)
        {
            ArgChecker.AssertArgNotNull(folder, "folder");
            bool isUpdate = folder.Attributes.ContainsKey("IsUpdateAvailable") && bool.Parse(folder.Attributes["IsUpdateAvailable"].ToString());

            if (isUpdate)
            {
                return GetSkinnedImage("FolderUpdate");
            }

            return GetSkinnedImage("Folder");
        }

        /// <summary>
        /// The workspace argument is ignored, so every workspace gets the same icon.
        /// </summary>
        public override Image GetIconForWorkspace(SolvaTraWorkspace solvaTraWorkspace)
        {
            return WorkspaceImage;
        }



        protected override Image GetIconForServiceProvider(ISolvaTraServiceProvider serviceProvider)
        {
            return GetSkinnedImage("ServiceProvidersIcon");
        }


        private Image GetSkinnedImage(string resourceName)
        {
            // For resource "word" the name becomes "<namespace>.Resources.wordIcons.word". The
            // namespace and the assembly searched both come from the runtime type, so a subclass
            // in another namespace or assembly looks up different resource names.
            var skinnedResourceName = string.Format("{0}.Resources.{1}Icons.{1}", GetType().Namespace, resourceName);

            try
            {
                Stream stream = GetType().Assembly.GetManifestResourceStream(skinnedResourceName);

                if (stream != null)
                {
                    var img = new Bitmap(stream);
                    // The Tag keeps the short resource name on the returned Bitmap.
                    img.Tag = resourceName;
                    return img;
                }
            }
            catch (Exception ex)
            {
                // Failures while opening or decoding the stream are logged here and then reported
                // as the InvalidOperationException below, which is also thrown when no stream is
                // found.
                LoggerManager.Logger.Error("Resource not found", ex);
            }

            throw new InvalidOperationException(string.Format("GetImage could not locate image resource: {0}", skinnedResourceName));
        }
    }
}
