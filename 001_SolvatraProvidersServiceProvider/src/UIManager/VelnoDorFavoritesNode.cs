/*
 * Defines two fixed tree nodes that list files not tied to any one folder: pinned files and
 * recently viewed files. Both are flat file containers. They cannot be dragged or dropped onto,
 * they have nothing to expand, and they ignore selection and context-menu requests. The host fills
 * their file list by calling LoadFiles, which asks the provider each time.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.FileBrowser.Base;
using Solvatra.Providers.ServiceProviders.VelnoDor.IconManager;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    /// <summary>The user's pinned (favorite) files, from every workspace.</summary>
    public class VelnoDorFavoritesNode : SolvaTraNode
    {
        public VelnoDorFavoritesNode(TreeView parentTreeView, ISolvaTraServiceProvider serviceProvider) : base(parentTreeView)
        {
            ServiceProvider = serviceProvider;
            Text = Name = "Favorites";
            // The provider's IconsManager must be a VelnoDorIconManager, otherwise this cast
            // throws.
            NodeImage = ((VelnoDorIconManager)serviceProvider.IconsManager).FavoriteImage;
        }

        public override bool CanDrag { get { return false; } set { } }
        public override bool CanDrop { get { return false; } set { } }
        public override bool IsFileContainer { get { return true; } }
        public override void ExpandNode() { }
        public override void Selected() { }
        public override void ShowContextMenu(Control control, Point location) { }

        /// <summary>The provider lists the favorites for no folder.</summary>
        public override List<SolvaTraFileMetadata> LoadFiles()
        {
            return ServiceProvider.GetFilesList(null);
        }
    }

    /// <summary>The files the user viewed last.</summary>
    public class VelnoDorRecentDocumentsNode : VelnoDorFavoritesNode
    {
        public VelnoDorRecentDocumentsNode(TreeView parentTreeView, ISolvaTraServiceProvider serviceProvider) : base(parentTreeView, serviceProvider)
        {
            // The base constructor runs first and sets the favorites text and image; these lines
            // replace them.
            Text = Name = "Recent Documents";
            NodeImage = ((VelnoDorIconManager)serviceProvider.IconsManager).RecentDocsImage;
        }

        public override List<SolvaTraFileMetadata> LoadFiles()
        {
            // The provider must be a VelnoDorServiceProvider, because GetRecentFiles is not part
            // of the provider interface.
            return ((VelnoDorServiceProvider)ServiceProvider).GetRecentFiles();
        }
    }
}
