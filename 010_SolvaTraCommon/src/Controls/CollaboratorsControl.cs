using System;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Controls
{
    /// <summary>
    /// Base of the collaborator panels a provider's UI manager hands to the save form
    /// (IProviderUIManager.GetCollaboratorsControl): the form initializes it with the file, reads
    /// the chosen collaborators and validates before saving. A panel with no list (nothing to pick)
    /// keeps these defaults: no collaborators, always valid.
    /// </summary>
    public abstract class CollaboratorsControl : UserControl
    {
        public abstract event Action<int> ItemCountChanged;

        public virtual SolvaTraCollaborator[] SelectedCollaborators
        {
            get { return new SolvaTraCollaborator[0]; }
        }

        public virtual bool IncludeAuthorInCollaborators
        {
            get { return false; }
        }

        public virtual bool AllowEmptyCollaborators
        {
            get { return false; }
        }

        public virtual void Initialize(ISolvaTraServiceProvider[] providers, ISolvaTraServiceProvider currentProvider, SolvaTraFileMetadata fileMetadata)
        {
        }

        public virtual void ClearAll()
        {
        }

        public virtual void EnableControls(bool enabled)
        {
            this.Enabled = enabled;
        }

        public virtual bool ValidateControl()
        {
            return true;
        }
    }
}
