/*
 * Gives each hook of a provider's UI a neutral default, so a subclass only has to implement
 * GetNodesProvider and override the hooks it changes. The account-based open check forwards to the
 * provider-based one, and the default popup takes its logo and caption from Parent.
 */
using System.Windows.Forms;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Interfaces.FileBrowser;
using SolvaTra.Common.Objects;
using SolvaTra.UI.Comments;

namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// The UI a provider offers when it adds nothing of its own: every file may be opened and
    /// co-authored, no collaborator, comment, about or save extras, plain file rows and columns,
    /// and a popup with the provider's logo. Providers override what they add.
    /// </summary>
    public abstract class DefaultProviderUIManager : IProviderUIManager
    {
        /// <summary>
        /// Parent is not checked for null here, but GetPopupNotifier dereferences it.
        /// </summary>
        protected DefaultProviderUIManager(ISolvaTraServiceProvider parent)
        {
            Parent = parent;
        }

        public ISolvaTraServiceProvider Parent { get; private set; }

        /// <summary>
        /// This is the only abstract member, so every concrete provider must supply its own nodes
        /// provider.
        /// </summary>
        public abstract ISolvaTraNodesProvider GetNodesProvider();

        public virtual bool ValidateOpenFile(SolvaTraFileMetadata fileMetadata, ISolvaTraServiceProvider provider) { return true; }

        /// <summary>
        /// Overriding only the provider overload also changes this check, because it passes on the
        /// account's provider. The account must not be null.
        /// </summary>
        public virtual bool ValidateOpenFile(SolvaTraFileMetadata fileMetadata, SolvatraAccount account) { return ValidateOpenFile(fileMetadata, account.ServiceProvider); }

        public virtual bool ValidateCoAuthoring(SolvaTraFileMetadata fileMetadata) { return true; }

        public virtual CollaboratorsControl GetCollaboratorsControl(SolvaTraFileMetadata fileMetadata) { return null; }

        public virtual SaveAdvancedControls GetSaveAdvancedControls() { return null; }

        public virtual AbstractCommentsControl GetCommentsControl(SolvaTraFileMetadata fileMetadata) { return null; }

        public virtual Control GetAboutControl(SolvaTraFileMetadata fileMetadata) { return null; }

        public virtual IPopupNotifier GetPopupNotifier()
        {
            // Each call builds a new notifier that shows the small logo and uses the provider's
            // name as its caption.
            return new AlertControlPopupNotifier { PopupLogo = Parent.IconsManager.GetImageLogo(LogoType.Small), Caption = Parent.ProviderName };
        }

        public virtual SolvaTraFileListItem GetFileListItem(SolvaTraFileMetadata fileMetadata)
        {
            return SolvaTraFileListItem.GetDefault(fileMetadata);
        }

        public virtual SolvaTraFileViewColumn[] GetFileListColumns(SolvaTraFolder folder)
        {
            return SolvaTraFileViewColumn.GetDefaultColumns();
        }

        /// <summary>
        /// Returns an empty array rather than null, so callers can enumerate the result without
        /// checking it first.
        /// </summary>
        public virtual SolvaTraFileBrowserColumn[] GetFileListExtraColumns(SolvaTraFolder folder) { return new SolvaTraFileBrowserColumn[0]; }
    }
}
