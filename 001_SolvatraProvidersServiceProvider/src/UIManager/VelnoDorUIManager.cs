/*
 * Supplies the VelnoDor-specific UI pieces that the DefaultProviderUIManager base asks for:
 * collaborator, comments, save, about and notifier controls, plus file list items and columns.
 * Several of these methods check LicenseValidator.IsPremiumUser for the parent provider's
 * CurrentUserId, and for other users they return a limited control or refuse the action. The
 * comments control is returned at once and filled in later. Its comments are fetched on a
 * background delegate and marshalled back to the control's thread, and then a CommentsMonitor
 * keeps pushing updates. Favorites changes from file list items run through AsyncRunner, and
 * failures are logged and shown in a message box.
 */
using System;
using System.Windows.Forms;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Interfaces.FileBrowser;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.ServiceProviders;
using Solvatra.Providers.ServiceProviders.VelnoDor.UIManager.DataSections;
using SolvaTra.Common;
using SolvaTra.Common.Log;
using SolvaTra.UI.Comments;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    /// <summary>
    /// Methods below cast Parent to VelnoDorServiceProvider, which matches the only provider type
    /// this constructor accepts.
    /// </summary>
    public class VelnoDorUIManager : DefaultProviderUIManager
    {
        #region Constructors

        public VelnoDorUIManager(VelnoDorServiceProvider parent) : base(parent) { }

        #endregion

        public override bool ValidateOpenFile(SolvaTraFileMetadata fileMetadata, ISolvaTraServiceProvider provider)
        {
            // Accepts every file and provider without any checks.
            return true;
        }

        public override CollaboratorsControl GetCollaboratorsControl(SolvaTraFileMetadata fileMetadata)
        {
            var provider = (VelnoDorServiceProvider)Parent;
            // Users without premium get a placeholder control instead of the subscribers list.
            if (!LicenseValidator.IsPremiumUser(provider.CurrentUserId, false))
            {
                return new VelnoDorEmptySubscibersControl(provider);
            }
            var control = new VelnoDorSubscribersControl();
            return control;
        }

        public override SaveAdvancedControls GetSaveAdvancedControls()
        {
            var provider = (VelnoDorServiceProvider)Parent;
            return new VelnoDorSaveAdvancedControls(provider);
        }

        public override IPopupNotifier GetPopupNotifier()
        {
            // A new notifier is built on each call, using the warnings logo from the parent's
            // icons manager.
            return new AlertControlPopupNotifier()
            {
                PopupLogo = Parent.IconsManager.GetImageLogo(LogoType.Warnings),
                Caption = "VelnoDor",
                MinimumWidth = 300,
            };
        }

        public override ISolvaTraNodesProvider GetNodesProvider()
        {
            return new VelnoDorNodesProvider();
        }

        public override AbstractCommentsControl GetCommentsControl(SolvaTraFileMetadata fileMetadata)
        {
            var provider = (VelnoDorServiceProvider)Parent;
            // Users without premium get a reduced comments control, and no comments are fetched
            // for them.
            if (!LicenseValidator.IsPremiumUser(provider.CurrentUserId, false))
            {
                return new VelnoDorFreeCommentsControl(provider);
            }

            var commentsControl = new CommentsControl
            {
                CurrentFile = fileMetadata,
            };
            // Clicking an author opens that user's info popup at the click coordinates relative to
            // parentControl.
            commentsControl.OnAuthorClicked += (parentControl, comment, args) =>
            {
                VelnoDorUserInfoPanel.ShowInPopUp(parentControl, fileMetadata.Provider, comment.User, args.X, args.Y);
            };
            var bottomControl = new VelnoDorAddCommentPanel
            {
                CurrentFile = fileMetadata,
            };
            // Adding a comment reloads the list through the same SetComments used for the initial
            // load.
            bottomControl.OnCommentAdded += commentsControl.SetComments;
            commentsControl.SetBottomPanel(bottomControl);

            var getCommentsFunc = new Func<SolvaTraComment[]>(() => { return fileMetadata.Provider.GetComments(fileMetadata); });
            // The callback runs off the UI thread, so every SetComments call is routed through
            // CommonUtilities.InvokeAction; EndInvoke rethrows any exception from GetComments into
            // the catch below.
            getCommentsFunc.BeginInvoke(result =>
            {
                try
                {
                    var comments = getCommentsFunc.EndInvoke(result);
                    CommonUtilities.InvokeAction(commentsControl, () => commentsControl.SetComments(comments));
                    // The monitor is created and started only after the first load succeeds, so a
                    // failed fetch leaves the control without live updates.
                    var monitor = new CommentsMonitor(commentsControl);
                    monitor.OnUpdateAvailable += (updatedComments) =>
                    {
                        CommonUtilities.InvokeAction(commentsControl, () => commentsControl.SetComments(updatedComments));
                    };
                    monitor.Start();
                }
                catch (Exception e)
                {
                    // On failure the error is shown and logged, and the already returned control
                    // stays empty.
                    MessageBoxHandler.ShowError("Could not obtain comments{0}{1}", Environment.NewLine, e.Message);
                    LoggerManager.Logger.Error("Could not obtain comments", e);
                }
            }, null);

            // Returned before the comments arrive; the control is populated later by the callback
            // above.
            return commentsControl;
        }

        public override Control GetAboutControl(SolvaTraFileMetadata fileMetadata)
        {
            return new VelnoDorAboutControl(fileMetadata.Provider);
        }

        public override bool ValidateCoAuthoring(SolvaTraFileMetadata fileMetadata)
        {
            var provider = (VelnoDorServiceProvider)Parent;
            if (!LicenseValidator.IsPremiumUser(provider.CurrentUserId, false))
            {
                // Shows a modal premium-only notice and then refuses co-authoring.
                new VelnoDorOnlyPremiumNotificationForm("Co-authoring is available only for premium accounts.", provider).ShowDialog();
                return false;
            }
            return true;
        }

        public override SolvaTraFileListItem GetFileListItem(SolvaTraFileMetadata fileMetadata)
        {
            var item = new VelnoDorFileListItem(fileMetadata)
            {
                Text = fileMetadata.Name,
            };
            var clItem = item;
            var serviceProvider = (VelnoDorServiceProvider)fileMetadata.Provider;
            // AsyncRunner passes the error callback a null exception on success, so only a
            // non-null one is logged and reported.
            clItem.OnAddToFavorites += metadata => { AsyncRunner.RunAsync(() => { serviceProvider.AddToFavorites(metadata); }, ex => { if (ex != null) { LoggerManager.Logger.Error("Could not add object", ex); MessageBoxHandler.ShowError("Could not add to favorites: {0}", ex.Message); } }); };
            clItem.OnRemoveFromFavorites += metadata => { AsyncRunner.RunAsync(() => { serviceProvider.RemoveFromFavorites(metadata); }, ex => { if (ex != null) { LoggerManager.Logger.Error("Could not remove object", ex); MessageBoxHandler.ShowError("Could not remove from favorites: {0}", ex.Message); } }); };
            return item;
        }

        public override SolvaTraFileViewColumn[] GetFileListColumns(SolvaTraFolder folder)
        {
            var fileNameColumn = new SolvaTraFileViewColumn(o => o.Name, (o, other, order) =>
            {
                // Ascending compares o with other, Descending swaps the operands, and any other
                // order treats the two files as equal.
                switch (order)
                {
                    case SortOrder.Ascending:
                        return o.Name.CompareTo(other.Name);
                    case SortOrder.Descending:
                        return other.Name.CompareTo(o.Name);
                    default:
                        return 0;
                }
            })
            {
                ColumnName = "Name",
                DefaultWidth = 370
            };
            // Displays only the short date but sorts on the full UpdatedTime, so two files updated
            // on the same day at 09:00 and 17:00 still sort by time even though both show the same
            // date.
            var dateCreatedOrModifiedColumn = new SolvaTraFileViewColumn(o => o.UpdatedTime.ToShortDateString(), (o, other, order) =>
            {
                switch (order)
                {
                    case SortOrder.Ascending:
                        var updatedTime = o.UpdatedTime;
                        return updatedTime.CompareTo(other.UpdatedTime);
                    case SortOrder.Descending:
                        return other.UpdatedTime.CompareTo(o.UpdatedTime);
                    default:
                        return 0;
                }
            })
            {
                ColumnName = "Date",
                DefaultWidth = 80
            };

            // Name is the first column and Date the second.
            return new[] { fileNameColumn, dateCreatedOrModifiedColumn };
        }
    }
}
