/*
 * Advanced pane of the save dialog that lets the user see and choose collaborators for the file
 * being saved. The constructor creates a CollaboratorsList that fills the control, and each
 * override passes its work to that list. The list is loaded with every account's provider, cleared
 * when the folder changes or the file is deleted, and refilled in the background when the selected
 * file changes. SelectedCollaborators gives the owning controls object the user's choice when save
 * data is collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Contacts.Controls;

namespace Solvatra.Providers.ServiceProviders.Google.GoogleDocs.UIManager
{
    /// <summary>
    /// Save advance Controls for GoogleDocs Save Dialog
    /// </summary>
    public class GoogleDocsSaveAdvanceControl : SaveAdvancedControl
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every override works on the same
        /// list.
        /// </summary>
        private readonly CollaboratorsList _collaboratorsList;
        private IContainer components;

        /// <summary>
        /// Collections of Selected Collaborators while Uploading Document
        /// </summary>
        public SolvaTraCollaborator[] SelectedCollaborators
        {
            get { return _collaboratorsList.SelectedCollaborators; }
        }

        public GoogleDocsSaveAdvanceControl()
        {
            InitializeComponent();

            var collaboratorsList = new CollaboratorsList();
            _collaboratorsList = collaboratorsList;
            // The label and refresh are hidden. The buttons stay disabled until
            // EnableControls(true) is called.
            _collaboratorsList.ShowLabel = false;
            _collaboratorsList.ButtonsEnabled = false;
            _collaboratorsList.RefreshDisplayed = false;
            _collaboratorsList.Dock = DockStyle.Fill;
            Controls.Add(_collaboratorsList);
        }

        public override void Initialize(Accounts accounts, SolvatraAccount currentAccount, SolvaTraFolder currentFolder, SolvaTraFileMetadata currentFile)
        {
            // Every account is turned into its service provider so the list can draw collaborators
            // from all of them. The current account's provider and file are passed alongside.
            _collaboratorsList.Initialize(accounts.GetAllAccounts().ConvertAll(a => a.ServiceProvider).ToArray(), currentAccount.ServiceProvider, currentFile);
        }

        public override void SelectedFileDeleted(SolvatraAccount currentAccount)
        {
            _collaboratorsList.ClearAll();
        }

        public override void FileSelectionChanged(SolvaTraFileMetadata currentFile, SolvatraAccount account)
        {
            // No selected file means there are no collaborators to show, so the list is emptied.
            if (currentFile == null)
            {
                _collaboratorsList.ClearAll();
                return;
            }

            // A provider that cannot report collaborators leaves the list as it was, without
            // clearing it.
            if (!account.ServiceProvider.Capabilities.CanGetCollaborators)
            {
                return;
            }

            // The busy indicator is shown here and hidden by updateAction once the fetch
            // completes.
            _collaboratorsList.ShowCircle(true);
            Func<List<SolvaTraCollaborator>> asyncAction = () => account.ServiceProvider.GetFileCollaborators(currentFile);
            // The callback runs on a pool thread, so each change to the list goes through
            // CommonUtilities.InvokeAction.
            asyncAction.BeginInvoke(result =>
                    {
                        Action updateAction = (() => _collaboratorsList.ShowCircle(false));
                        try
                        {
                            // EndInvoke rethrows any exception from GetFileCollaborators, which
                            // the catch below then handles.
                            List<SolvaTraCollaborator> collaborators = asyncAction.EndInvoke(result);
                            CommonUtilities.InvokeAction(_collaboratorsList, updateAction);
                            // The provider is passed with the collaborators so the list knows
                            // their source. The final false is forwarded as given.
                            Action setCollaboratorsAction = (() => _collaboratorsList.SetCollaborators(collaborators.ToArray(),
                                         account.ServiceProvider, false));
                            CommonUtilities.InvokeAction(_collaboratorsList, setCollaboratorsAction);
                        }
                        catch (Exception ex)
                        {
                            // An exception is ignored silently when its second-level inner
                            // exception contains the text "Document not added in user account.".
                            // Any other failure shows an error and hides the busy indicator.
                            if (ex.InnerException == null || ex.InnerException.InnerException == null ||
                                !ex.InnerException.InnerException.Message.Contains("Document not added in user account."))
                            {
                                MessageBoxHandler.ShowError("Failed to get collaborators:{0}", ex.Message);
                                CommonUtilities.InvokeAction(_collaboratorsList, updateAction);
                            }
                        }

                    }, null);
        }

        public override void FolderSelectionChanged(SolvaTraFolder currentFolder, SolvatraAccount account)
        {
            _collaboratorsList.ClearAll();
        }

        public override bool ValidateControl()
        {
            return _collaboratorsList.ValidateControl();
        }

        /// <summary>
        /// Only the list's buttons follow the enable flag; the list itself stays usable.
        /// </summary>
        public override void EnableControls(bool enable)
        {
            _collaboratorsList.ButtonsEnabled = enable;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GoogleDocsSaveAdvanceControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = Color.Transparent;
            this.Name = "GoogleDocsSaveAdvanceControl";
            this.Size = new System.Drawing.Size(428, 322);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
