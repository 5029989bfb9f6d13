using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Controls.SaveAdvancedControls
{
    /// <summary>
    /// A provider's panel in the save form: told of the account, folder and file the user picks,
    /// asked to validate before the save and enabled or disabled with the form.
    /// </summary>
    public class SaveAdvancedControl : UserControl
    {
        public virtual void Initialize(Accounts accounts, SolvatraAccount currentAccount, SolvaTraFolder currentFolder, SolvaTraFileMetadata currentFile) { }

        public virtual void SelectedFileDeleted(SolvatraAccount currentAccount) { }

        public virtual void FileSelectionChanged(SolvaTraFileMetadata currentFile, SolvatraAccount account) { }

        public virtual void FolderSelectionChanged(SolvaTraFolder currentFolder, SolvatraAccount account) { }

        public virtual bool ValidateControl() { return true; }

        public virtual void EnableControls(bool enable) { Enabled = enable; }
    }

    /// <summary>
    /// The save-form extras of one account (IProviderUIManager.GetSaveAdvancedControls): an extra
    /// control beside the file name, an advanced panel, and the data they give the upload.
    /// </summary>
    public abstract class SaveAdvancedControls
    {
        /// <summary>The account the save goes to; set by the save form.</summary>
        public SolvatraAccount ParentAccount { get; set; }

        public abstract SaveAdvancedControl ExtraControl { get; }

        public abstract SaveAdvancedControl AdvancedControl { get; }

        public abstract object GetAdvancedSaveData();

        /// <summary>The save may go on when each control there is valid.</summary>
        public virtual bool ValidateControls()
        {
            return (ExtraControl == null || ExtraControl.ValidateControl()) && (AdvancedControl == null || AdvancedControl.ValidateControl());
        }
    }
}
