/*
 * Contract through which shared code sets the add-in's button images and labels. Each Set...Image
 * method takes one or two ImageList objects plus a key naming the image, and the properties below
 * supply names, tooltip, key tip and visibility.
 */
using System.Windows.Forms;

namespace SolvaTra.Common.Interfaces
{
    public interface IOfficeAddIn
    {
        void SetRibbonMenuImage(ImageList imageList32, string imageKey);
        void SetDashboardImage(ImageList imageList32, ImageList imageList16, string imageKey);
        /// <summary>
        /// Unlike its siblings, this setter takes a second key, defaultImageKey, alongside
        /// imageKey.
        /// </summary>
        void SetDashboardClickedImage(ImageList imageList32, ImageList imageList16, string imageKey, string defaultImageKey);
        void SetOpenImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetShareImage(ImageList imageList32, string imageKey);
        void SetPermissionsImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetUpdateImage(ImageList imageList32, string imageKey);
        void SetSettingsImage(ImageList imageList32, string imageKey);
        void SetHelpImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetAboutImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetSaveImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetSaveAsImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetCheckFileUpdatesImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetOverwriteImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetMergeImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetEmailImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetOpenOnlineImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetCopyLinkImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetCheckForUpdatesImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetFeedbackImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetBugReportImage(ImageList imageList32, ImageList imageList16, string imageKey);
        void SetAccountsImage(ImageList imageList32, ImageList imageList16, string imageKey);
        /// <summary>
        /// The last three setters take only the imageList16 list, while most others also take
        /// imageList32 and some take imageList32 alone.
        /// </summary>
        void SetImageSearchImage(ImageList imageList16, string imageKey);
        void SetWebSearchImage(ImageList imageList16, string imageKey);
        void SetInnerHelpImage(ImageList imageList16, string imageKey);
        /// <summary>
        /// Every property here except AddinName is write-only, so callers cannot read back a name,
        /// tooltip, key tip or visibility once set.
        /// </summary>
        string PermissionsControlsName { set; }
        string DashboardControlsName { set; }
        string AddinName { get; set; }
        string PermissionsControlsToolTip { set; }
        string ToolbarsName { set; }
        bool PermissionsControlsVisiblity { set; }
        string RibbonTabKeyTip { set; }
    }
}
