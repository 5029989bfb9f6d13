/*
 * Chooses Google-specific icons, loaded from embedded resources through the base class loader, for
 * converted Office files, folders, workspaces and the two named service providers. Anything it
 * does not handle itself is passed back to the base class: unconverted files and folders without a
 * special kind. The base GetImage dispatch reaches these overrides by the runtime type of each
 * object.
 */
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Interfaces;
using System.Drawing;
using System;

namespace IconsManager
{
    public class SolvaTraGoogleIconsManager : SolvaTraIconsManager
    {
        public const string GoogleDocsIcon = "GoogleDocs.jpg";
        public const string GoogleSitesIcon = "GoogleSites.jpg";
        public const string GoogleSiteIcon = "home2.png";
        public const string GoogleSitesCabinetFolder = "fileCabinet.ico";

        /// <summary>
        /// These private names shadow the base class constants of the same names, so this class
        /// returns the "Converted" images while the base switch keeps its own "Unconverted" ones.
        /// </summary>
        private const string DOC_IMAGE_NAME = "ConvertedDOC.jpg";
        private const string XLS_IMAGE_NAME = "ConvertedXLS.jpg";
        private const string PPT_IMAGE_NAME = "ConvertedPPT.jpg";

        public virtual Image GoogleSite
        {
            get { return GetImageFromResourceFile(GoogleSiteIcon); }
        }

        public virtual Image GoogleSiteCabinetFolder
        {
            get { return GetImageFromResourceFile(GoogleSitesCabinetFolder); }
        }

        /// <summary>
        /// Converted files get the converted image for their Office family, and any other converted
        /// type gives null instead of falling back to the base. Unconverted files go to the base
        /// mapping, so an unconverted Word97 file gets UnconvertedDOC.jpg and a converted one gets
        /// ConvertedDOC.jpg.
        /// </summary>
        public override Image GetIconForFileMetadata(SolvaTraFileMetadata fileMetadata)
        {
            ArgChecker.AssertArgNotNull(fileMetadata, "solvaTraMetadata");
            if (fileMetadata.IsConverted)
            {
                switch (fileMetadata.FileType)
                {
                    case OfficeFileType.Excel97:
                    case OfficeFileType.Excel2007:
                    case OfficeFileType.OldExcel5:
                        return GetImageFromResourceFile(XLS_IMAGE_NAME);
                    case OfficeFileType.Word2007:
                    case OfficeFileType.Word97:
                        return GetImageFromResourceFile(DOC_IMAGE_NAME);
                    case OfficeFileType.PowerPoint97:
                    case OfficeFileType.PowerPoint2007:
                        return GetImageFromResourceFile(PPT_IMAGE_NAME);
                    default:
                        return null;
                }
            }
            else
            {
                return base.GetIconForFileMetadata(fileMetadata);
            }
        }

        public override Image GetIconForFolder(SolvaTraFolder folder)
        {
            // Folders with no Kind (Google Docs folders) or whose Kind equals the INBOX name,
            // ignoring case, keep the base folder icon; every other kind shows as a cabinet folder.
            if (folder.Attributes[SolvaTraFolderAttributeNames.Kind] == null || folder.Attributes[SolvaTraFolderAttributeNames.Kind].ToString().ToLower()==SolvaTraFolderKind.INBOX.ToString().ToLower())
                return base.GetIconForFolder(folder);      
            
            return GoogleSiteCabinetFolder;
        }

        /// <summary>
        /// Every workspace gets the site image whatever it holds, which replaces the base method
        /// that throws NotImplementedException.
        /// </summary>
        public override Image GetIconForWorkspace(SolvaTraWorkspace solvaTraWorkspace)
        {
            return GoogleSite;
        }

        /// <summary>
        /// Provider names must match exactly, case included. Any other name returns null, which
        /// GetImage passes on and AddImageToImageList turns into an empty key.
        /// </summary>
        protected override Image GetIconForServiceProvider(ISolvaTraServiceProvider serviceProvider)
        {
            ArgChecker.AssertArgNotNull(serviceProvider, "serviceProvider");

            switch (serviceProvider.ProviderName)
            {
                case "Google Shared Content":
                   return GetImageFromResourceFile(GoogleSitesIcon);

                case "Google Docs":
                    return GetImageFromResourceFile(GoogleDocsIcon);
            }

            return null;
        }
    }
}
