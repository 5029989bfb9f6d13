/*
 * One row of a collaborator list, pairing a contact picker for an email address with two radio
 * buttons that map to a permission value and a delete link. The owner builds it with a row index
 * and contact providers, then calls PopulateContactsList to fill the picker and SetPermission to
 * show an existing collaborator. Picker text changes are passed on as ContactTextChanged, and the
 * delete link raises OnDeleted with the stored index.
 */
using System;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Contacts.Interfaces;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Objects;

namespace SolvaTra.Contacts.Controls
{
    public partial class CollaboratorItem : UserControl
    {

        public delegate void DeletedEventHandler(Int32 index);
        public event Action ContactTextChanged;
        public event DeletedEventHandler OnDeleted;

        public Int32 Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public Boolean ValidEmail
        {
            get
            {
                if (solvaTraContactPicker.EmailAddress.Trim() == String.Empty)
                {
                    return true;
                }
                else
                {
                    return CommonUtilities.IsEmail(solvaTraContactPicker.EmailAddress.Trim());
                }
            }
            set { }
        }

        public CollaboratorItem(Int32 index, ISolvaTraContactProvider[] contactProviders)
        {
            InitializeComponent();
            this.Index = index;
            this.contactProviders = contactProviders;
            solvaTraContactPicker.OnContactTextChanged += () =>
            {
                // The null check keeps the relay from throwing when nothing has subscribed.
                if (ContactTextChanged != null)
                    ContactTextChanged();
            };
        }

        public SolvaTraPremissions Permissions
        {
            // In the UserSpecified layout the full-access button stays checked, so this returns
            // Readwrite there.
            get { return this.radioButtonFullAccess.Checked ? SolvaTraPremissions.Readwrite : SolvaTraPremissions.Read; }
        }

        public void Enable(Boolean enable)
        {
            this.Enabled = enable;
        }

        public String Email
        {
            get { return this.solvaTraContactPicker.EmailAddress; }
            set { this.solvaTraContactPicker.EmailAddress = value; }
        }

        public void PopulateContactsList()
        {
            // Every provider is added before Populate runs; a null provider array makes this loop
            // throw.
            foreach (ISolvaTraContactProvider provider in contactProviders)
            {
                solvaTraContactPicker.AddContactProvider(provider);
            }

            solvaTraContactPicker.Populate();
        }

        public void SetPermission(SolvaTraCollaborator collaborator, Boolean readOnly)
        {
            switch (collaborator.Permissions)
            {
                case SolvaTraPremissions.Readwrite:
                    this.radioButtonFullAccess.Checked = true;
                    break;
                case SolvaTraPremissions.Read:
                    this.radioButtonReadOnly.Checked = true;
                    break;
                // Collapses the row to a single checked "User Specified" button; values not listed
                // leave the designer default, Modify checked.
                case SolvaTraPremissions.UserSpecified:
                    this.radioButtonReadOnly.Visible = false;
                    this.radioButtonFullAccess.Anchor = AnchorStyles.None;
                    this.radioButtonFullAccess.Text = "User Specified";
                    this.radioButtonFullAccess.Checked = true;
                    break;
            }

            // Applied after the switch, so the lock holds whatever permission was shown.
            if (readOnly)
            {
                solvaTraContactPicker.ReadOnly = true;
                this.linkLabelDelete.Visible = false;
                this.radioButtonFullAccess.Enabled = this.radioButtonReadOnly.Enabled = false;
            }
        }
        // // ------------------------------------------ [ CONTROL EVENTS ] ------------------------------------------

        private void LinkLabelDelete_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (this.OnDeleted != null)
            {
                this.OnDeleted(this.Index);
            }
        }

        private ISolvaTraContactProvider[] contactProviders;
        private Int32 index;
    }
}
