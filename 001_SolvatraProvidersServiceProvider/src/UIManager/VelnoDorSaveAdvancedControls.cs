/*
 * Adds a subscriber picker to the host's save form. The picker exists only when the licence check
 * passes. Otherwise AdvancedControl is null and the save data is an empty array. The host drives
 * SubscribersSaveControl through Initialize and the selection callbacks, each of which reloads the
 * VelnoDorSubscribersControl, and reads the picked collaborators back through GetAdvancedSaveData.
 */
using System.Windows.Forms;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Objects;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    /// <summary>
    /// The save form's subscriber list: premium users pick who is notified of the upload, from
    /// the file's subscribers or, for a new file, the members of the folder's space.
    /// </summary>
    public class VelnoDorSaveAdvancedControls : SaveAdvancedControls
    {
        /// <summary>
        /// Null for free users; it is only created when the licence check passes.
        /// </summary>
        private readonly SubscribersSaveControl advancedControl;

        public VelnoDorSaveAdvancedControls(VelnoDorServiceProvider provider)
        {
            // Licence messages are turned off here, so building the save form never pops up a
            // licence dialog.
            if (LicenseValidator.IsPremiumUser(provider.CurrentUserId, false))
                advancedControl = new SubscribersSaveControl();
        }

        public override SaveAdvancedControl ExtraControl { get { return null; } }

        public override SaveAdvancedControl AdvancedControl { get { return advancedControl; } }

        /// <summary>The subscribers picked (none for free users).</summary>
        public override object GetAdvancedSaveData()
        {
            // Free users always get an empty array, never null.
            return advancedControl == null ? new SolvaTraCollaborator[0] : advancedControl.Subscribers.SelectedCollaborators;
        }

        private class SubscribersSaveControl : SaveAdvancedControl
        {
            public readonly VelnoDorSubscribersControl Subscribers = new VelnoDorSubscribersControl { Dock = DockStyle.Fill };

            public SubscribersSaveControl() { Controls.Add(Subscribers); }

            public override void Initialize(Accounts accounts, SolvatraAccount currentAccount, SolvaTraFolder currentFolder, SolvaTraFileMetadata currentFile)
            {
                // A file takes precedence over a folder. With neither, the list is left as it is.
                if (currentFile != null) FileSelectionChanged(currentFile, currentAccount);
                else if (currentFolder != null) FolderSelectionChanged(currentFolder, currentAccount);
            }

            public override void FileSelectionChanged(SolvaTraFileMetadata currentFile, SolvatraAccount account)
            {
                // A null file leaves the current list unchanged.
                if (currentFile != null) Subscribers.SetSubscribers(currentFile);
            }

            public override void FolderSelectionChanged(SolvaTraFolder currentFolder, SolvatraAccount account)
            {
                // This line reads account.ServiceProvider, so a null account throws here.
                Subscribers.SetSubscribers(currentFolder, account.ServiceProvider);
            }

            /// <summary>
            /// Once the selected file is deleted, nobody is listed.
            /// </summary>
            public override void SelectedFileDeleted(SolvatraAccount currentAccount) { Subscribers.ClearAll(); }

            /// <summary>
            /// Validation of the save is left entirely to the subscriber list.
            /// </summary>
            public override bool ValidateControl() { return Subscribers.ValidateControl(); }
        }
    }
}
