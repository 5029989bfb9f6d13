/*
 * Lays out a dialog around a given collaborators control, with Update and Cancel buttons pinned to
 * the bottom right, and initializes the control once it is placed. On Update, the selection is
 * validated and merged with the file's owners as the control's settings require. The result is
 * written into the metadata and sent to the file's provider with no mail. On success an info
 * message is shown and the form closes with OK; on failure the error is logged and shown, and the
 * form stays open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;

namespace IxriVia.Forms
{
    /// <summary>
    /// Collaborate: the online file's collaborators in the control its provider's UI manager gives
    /// (GetCollaboratorsControl); Update hands the changes to the provider.
    /// </summary>
    public class CollaborateForm : Form
    {
        private readonly CollaboratorsControl collaborators;
        private readonly SolvaTraFileMetadata fileMetadata;

        /// <summary>The file's metadata must hold its collaborators as read from the provider.</summary>
        public CollaborateForm(CollaboratorsControl collaborators, ISolvaTraServiceProvider[] providers, SolvaTraFileMetadata fileMetadata)
        {
            this.collaborators = collaborators;
            this.fileMetadata = fileMetadata;
            GalriTo texts = GalriTo.Instance;
            Text = texts.GetStringResource("IxriViaModule_SetLocalizedCaptions_Collaborate") + " - " + fileMetadata.Name;
            StartPosition = FormStartPosition.CenterScreen;
            // Width is the control's width or 480, whichever is larger, plus 16 for the side
            // margins; height is the control's height plus 50 for the button row. For example, a
            // 300×200 control gives a 496×250 client area.
            ClientSize = new Size(Math.Max(collaborators.Width, 480) + 16, collaborators.Height + 50);
            collaborators.Location = new Point(8, 8);
            // The control is resized to fill the client area less the margins, and its anchors on
            // all four sides make it grow with the form.
            collaborators.Size = new Size(ClientSize.Width - 16, ClientSize.Height - 50);
            collaborators.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            var update = new Button { Name = "updateButton", Text = texts.GetStringResource("Addin_Update"), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var cancel = new Button { Name = "cancelButton", Text = texts.GetStringResource("Addin_Cancel"), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            // Cancel is placed from the bottom-right corner of the final client size, and Update 8
            // pixels to its left.
            cancel.Location = new Point(ClientSize.Width - cancel.Width - 8, ClientSize.Height - cancel.Height - 10);
            update.Location = new Point(cancel.Left - update.Width - 8, cancel.Top);
            update.Click += UpdateButtonClick;
            Controls.AddRange(new Control[] { collaborators, update, cancel });
            CancelButton = cancel;
            collaborators.Initialize(providers, fileMetadata.Provider, fileMetadata);
        }

        /// <summary>
        /// The collaborators chosen go to the provider. A control that leaves out the author keeps
        /// the owners' rights as they were; an empty choice, where the control doesn't allow one,
        /// changes nothing.
        /// </summary>
        private void UpdateButtonClick(object sender, EventArgs e)
        {
            if (!collaborators.ValidateControl())
            {
                return;
            }
            // The owners are read from the metadata before it changes, so they are the
            // collaborators with Owner permission as the metadata held them.
            List<SolvaTraCollaborator> owners = fileMetadata.Collaborators.Where(c => c.Permissions == SolvaTraPremissions.Owner).ToList();
            List<SolvaTraCollaborator> chosen = collaborators.SelectedCollaborators
                .Where(c => collaborators.IncludeAuthorInCollaborators || !owners.Any(o => o.IsSameContact(c))).ToList();
            if (!collaborators.IncludeAuthorInCollaborators)
            {
                chosen.InsertRange(0, owners);
            }
            // An empty list replaces the collaborators only if the control allows one; otherwise
            // the metadata keeps its list, and the update below is still sent.
            if (chosen.Count > 0 || collaborators.AllowEmptyCollaborators)
            {
                fileMetadata.Collaborators = chosen;
            }
            try
            {
                fileMetadata.Provider.UpdateFileMetadata(fileMetadata, new SolvaTraMailSettings(SolvaTraMailOptions.DontSend));
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Updating the collaborators failed: " + fileMetadata, ex);
                MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource("CollaborateForm_UpdateButtonClick_UpdateCollaboratorsError") + Environment.NewLine + ex.Message);
                // After a failure the form stays open, so the user can try again or cancel.
                return;
            }
            MessageBoxHandler.ShowInfo(GalriTo.Instance.GetStringResource("CollaborateForm_UpdateButtonClick_CollaboratorsUpdated"));
            // Closes the dialog, and the caller reads OK as a successful update.
            DialogResult = DialogResult.OK;
        }
    }
}
