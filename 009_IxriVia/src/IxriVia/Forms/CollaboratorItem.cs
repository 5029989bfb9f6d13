/*
 * A single collaborator row: a contact picker holding an email address, Read Only and Read/Write
 * radio buttons, and a Delete link. The owner creates it with a row index and can pass credentials
 * before calling PopulateContactsList to fill the picker. Afterwards it reads Email, ValidEmail
 * and Permissions back. Clicking Delete raises OnDeleted with the stored index, and picker text
 * changes are passed on through ContactTextChanged. SetPermission shows an existing collaborator's
 * rights and can lock the whole row.
 */
using System;
using System.Net;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using SolvaTra.Common.Utilities;
using SolvaTra.Contacts.Controls;
using SolvaTra.Contacts.ContactProviders;
using SolvaTra.Common.Objects;
using System.ComponentModel;

namespace IxriVia.Forms
{
    public class CollaboratorItem : UserControl
    {
        private readonly IContainer components = null;
        private RadioButton rbReadOnly;
        private RadioButton rbReadWrite;
        private Label lblEmail;
        private LinkLabel DeleteBtn;
        private SolvaTraContactPicker contactPicker;

        public event DeletedEventHandler OnDeleted;
        public delegate void DeletedEventHandler(int index);
        public event Action ContactTextChanged;
        /// <summary>
        /// This is the value OnDeleted reports, and only the constructor and the Index setter
        /// change it.
        /// </summary>
        int m_Index;
        /// <summary>
        /// Stays null until SetCreddentials or the first GetCreddentials call, which creates an
        /// empty list.
        /// </summary>
        List<NetworkCredential> m_credentials;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rbReadOnly = new RadioButton();
            this.rbReadWrite = new RadioButton();
            this.lblEmail = new Label();
            this.DeleteBtn = new LinkLabel();
            this.contactPicker = new SolvaTraContactPicker();
            this.SuspendLayout();
            // 
            // rbReadOnly
            // 
            this.rbReadOnly.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.rbReadOnly.AutoSize = true;
            this.rbReadOnly.Checked = true;
            this.rbReadOnly.Location = new Point(328, 1);
            this.rbReadOnly.Name = "rbReadOnly";
            this.rbReadOnly.Size = new Size(75, 17);
            this.rbReadOnly.TabIndex = 1;
            this.rbReadOnly.TabStop = true;
            this.rbReadOnly.Text = "Read Only";
            this.rbReadOnly.UseVisualStyleBackColor = true;
            // 
            // rbReadWrite
            // 
            this.rbReadWrite.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.rbReadWrite.AutoSize = true;
            this.rbReadWrite.Location = new Point(410, 1);
            this.rbReadWrite.Name = "rbReadWrite";
            this.rbReadWrite.Size = new Size(87, 17);
            this.rbReadWrite.TabIndex = 2;
            this.rbReadWrite.Text = "Read/Write";
            this.rbReadWrite.TextImageRelation = TextImageRelation.TextAboveImage;
            this.rbReadWrite.UseVisualStyleBackColor = true;
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new Point(3, 3);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new Size(35, 13);
            this.lblEmail.TabIndex = 3;
            this.lblEmail.Text = "Email:";
            // 
            // DeleteBtn
            // 
            this.DeleteBtn.Anchor = AnchorStyles.Right;
            this.DeleteBtn.AutoSize = true;
            this.DeleteBtn.Location = new Point(503, 3);
            this.DeleteBtn.Name = "DeleteBtn";
            this.DeleteBtn.Size = new Size(38, 13);
            this.DeleteBtn.TabIndex = 3;
            this.DeleteBtn.TabStop = true;
            this.DeleteBtn.Text = "Delete";
            this.DeleteBtn.LinkClicked += new LinkLabelLinkClickedEventHandler(this.DeleteBtn_Click);
            // 
            // contactPicker
            // 
            this.contactPicker.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            this.contactPicker.EmailAddress = "";
            this.contactPicker.Location = new Point(36, 1);
            this.contactPicker.Name = "contactPicker";
            this.contactPicker.ReadOnly = false;
            this.contactPicker.Size = new Size(286, 22);
            this.contactPicker.TabIndex = 0;
            // 
            // CollaboratorItem
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.Controls.Add(this.contactPicker);
            this.Controls.Add(this.DeleteBtn);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.rbReadWrite);
            this.Controls.Add(this.rbReadOnly);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Name = "CollaboratorItem";
            this.Size = new Size(561, 23);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }

        }

        public bool ValidEmail
        {

            get
            {
                //if field is blank it is valid
                if (contactPicker.EmailAddress.Trim() == string.Empty)
                {
                    return true;
                }
                string txt = contactPicker.EmailAddress.Trim();
                return CommonUtilities.IsEmail(txt);
            }
            set { }
        }
        
        public CollaboratorItem(int index)
        {

            InitializeComponent();
            Index = index;
            // Re-raises the picker's event from this row, and only when someone has subscribed.
            contactPicker.OnContactTextChanged += () => { if (ContactTextChanged != null) ContactTextChanged(); };

        }


        public SolvaTraPremissions Permissions
        {
            // Any state other than Read Only checked maps to ReadWrite. An Owner row keeps
            // rbReadOnly checked under the "Owner" caption, so it reports Read.
            get { return rbReadOnly.Checked ? SolvaTraPremissions.Read : SolvaTraPremissions.ReadWrite; }
        }


        public void Enable(bool enable)
        {
            this.Enabled = enable;
        }

        public string Email
        {
            get { return contactPicker.EmailAddress; }
            set { contactPicker.EmailAddress = value; }
        }


        public List<NetworkCredential> GetCreddentials()
        {
            if (m_credentials == null)
            {
                m_credentials = new List<NetworkCredential>();
            }
            return m_credentials;
        }

        public void SetCreddentials(List<NetworkCredential> credentials)
        {
            m_credentials = credentials;
        }

        public void PopulateContactsList()
        {
            // Adds one Google provider per credential. With no credentials, Populate still runs.
            foreach (NetworkCredential acc in GetCreddentials())
            {
                contactPicker.AddContactProvider(new GoogleContactProvider(acc));
            }

            contactPicker.Populate();
        }

        public void SetPermission(SolvaTraCollaborator collaborator, bool readOnly)
        {
            // Any other permission value leaves the radio buttons as they were, with Read Only
            // checked by default.
            switch (collaborator.Permissions)
            {
                case SolvaTraPremissions.Read:
                    {
                        rbReadOnly.Checked = true;

                        break;
                    }
                case SolvaTraPremissions.ReadWrite:
                    {
                        rbReadWrite.Checked = true;
                        break;
                    }

                case SolvaTraPremissions.Owner:
                    {
                        // For an owner, rbReadOnly becomes a fixed "Owner" caption, and clearing
                        // its anchor stops it from following the right edge.
                        rbReadWrite.Visible = false;
                        rbReadOnly.Anchor = (AnchorStyles.None);
                        rbReadOnly.Text = "Owner";
                        rbReadOnly.Checked = true;

                        break;
                    }
            }
            // This runs after the switch, so the lock applies whatever the permission.
            if (readOnly)
            {
                DeleteBtn.Visible = false;
                contactPicker.ReadOnly = true;
                rbReadWrite.Enabled = false;
                rbReadOnly.Enabled = false;
            }


        }

        private void DeleteBtn_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // With no subscriber, clicking Delete does nothing.
            if (OnDeleted != null)
            {
                OnDeleted(Index);
            }
        }
    }

}
