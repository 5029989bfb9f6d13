/*
 * A WinForms control that keeps a scrolling panel of CollaboratorItem rows, one email address per
 * row, and turns them back into SolvaTraCollaborator objects. Initialize collects the distinct
 * contact sources from the providers and fills rows from the file metadata. SetCollaborators, the
 * Add dialog and AddNewSharedControl append rows, each stacked under the one before. The Refresh
 * button clears the rows and refills them from the stored provider and metadata. Every change to
 * the rows raises ItemCountChanged with the count of non-blank emails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using SolvaTra.Common;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Interfaces;
using SolvaTra.Contacts.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Contacts.Forms;
using SolvaTra.Resources;

namespace SolvaTra.Contacts.Controls
{
	public class CollaboratorsList : CollaboratorsControl
	{
		/// <summary>
		/// Stored only by SetCollaborators; the Refresh button fetches through it, and its
		/// AccountName marks the user's own row.
		/// </summary>
		private ISolvaTraServiceProvider m_currentLiveProvider;
		/// <summary>
		/// Built in Initialize and handed to every new row and to the Add dialog, so rows created
		/// before Initialize receive null.
		/// </summary>
		private ISolvaTraContactProvider[] m_contactProviders;
		/// <summary>
		/// Rows in display order; each row's Index equals its position here, which m_sc_OnDeleted
		/// relies on when it removes by index.
		/// </summary>
		private readonly List<CollaboratorItem> m_sharedControls;
		/// <summary>
		/// Set only when Initialize receives metadata; Refresh passes it to GetFileCollaborators.
		/// </summary>
		private SolvaTraFileMetadata m_fileMetadata;

		private System.ComponentModel.IContainer components;
		private Panel m_panel;
		private LoadingCircle m_circle;
		private Button m_btnAdd;
		private Button m_btnRemove;
		private Button m_btnRefresh;
		private LabelControl m_lbl;

		public bool ButtonsEnabled
		{
			get { return m_btnRefresh.Enabled; }
			set { m_btnRefresh.Enabled = m_btnRemove.Enabled = m_btnAdd.Enabled = value; }
		}

		public bool RefreshDisplayed
		{
			get { return m_btnRefresh.Visible; }
			set { m_btnRefresh.Visible = value; }
		}

		public bool ShowLabel
		{
			get
			{
				return m_lbl.Visible;
			}
			// Showing the label pushes the panel down and shrinks it by the label's height, and
			// hiding reverses that; with the design height of 13, showing moves Top from 20 to 33
			// and Height from 253 to 240.
			set
			{
				if (value)
				{
					m_panel.Height -= m_lbl.Height;
					m_panel.Top += m_lbl.Height;
				}
				else
				{
					m_panel.Height += m_lbl.Height;
					m_panel.Top -= m_lbl.Height;
				}
				m_lbl.Visible = value;
			}
		}

		/// <summary>
		/// The argument counts rows with a non-blank trimmed email, not all rows.
		/// </summary>
		public override event Action<int> ItemCountChanged; 

		public override void ClearAll()
		{
			// Walks backward so RemoveAt never shifts a row that is still to be visited.
			for (int i = m_sharedControls.Count - 1; i >= 0; i--)
			{
				m_sharedControls[i].Dispose();
				m_sharedControls.RemoveAt(i);
			}
			
			if (ItemCountChanged != null)
			{
			    ItemCountChanged(GetSyncEmails().Count);
			}
		}

		public override void EnableControls(bool enabled)
		{
			m_btnRemove.Enabled = enabled;
			m_btnAdd.Enabled = enabled;
			m_btnRefresh.Enabled = enabled;
		}

		public override bool ValidateControl()
		{
			// All is true for an empty list, so a control with no rows passes validation without a
			// message.
			bool valid = m_sharedControls.All(collab => collab.ValidEmail);
			if (!valid)
			{
				MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource(SolvaTraResourceNames.SyncIdentityParametersMailValidation));
			}
			return valid;
		}

		public override SolvaTraCollaborator[] SelectedCollaborators
		{
			get { return GetCollaborators().ToArray(); }
		}

		public override void Initialize(ISolvaTraServiceProvider[] providers, ISolvaTraServiceProvider currentProvider, SolvaTraFileMetadata fileMetadata)
		{
			ArgChecker.AssertArgNotNull(providers, SolvaTraResourceNames.ArgCheckerNameProviders);
			ArgChecker.AssertArgNotNull(currentProvider, SolvaTraResourceNames.ArgChecekrNameCurrentProvider);

			// Rebuilt on each call; rows that already exist keep the array they were created with.
			m_contactProviders = GetContactProviders(providers);

			// Without metadata no rows are added, m_fileMetadata keeps its earlier value and
			// currentProvider is not stored.
			if (fileMetadata != null)
			{
				m_fileMetadata = fileMetadata;
				SetCollaborators(fileMetadata.Collaborators.ToArray(), currentProvider, true);
			}
		}

		/// <summary>
		/// True only when at least one row exists and every row's trimmed email is blank; with no
		/// rows the result is false.
		/// </summary>
		public bool IsAllEmpty()
		{
			if (m_sharedControls.Count == 0)
			{
				return false;
			}
			foreach (CollaboratorItem item in m_sharedControls)
			{
				if (String.Compare(String.Empty, item.Email.Trim()) != 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Same test as ValidateControl but shows no message; true when there are no rows.
		/// </summary>
		public bool IsAllValid()
		{
			bool isAllvalid = true;
			foreach (CollaboratorItem item in m_sharedControls)
			{
				if (!item.ValidEmail)
				{
					isAllvalid = false;
					break;
				}
			}

			return isAllvalid;
		}


		/// <summary>
		/// Each non-blank row becomes a new contact holding just that trimmed address plus the
		/// row's permissions, so the result can be shorter than the row list.
		/// </summary>
		public List<SolvaTraCollaborator> GetCollaborators()
		{
			List<SolvaTraCollaborator> res = new List<SolvaTraCollaborator>();

			foreach (CollaboratorItem item in m_sharedControls)
			{
				if (String.Compare(String.Empty, item.Email.Trim()) != 0) // truncate empty emails
				{
					SolvaTraContact contact = new SolvaTraContact();
					contact.Emails.Add(new SolvaTraEmail{Address = item.Email.Trim()});

					SolvaTraCollaborator curCollaborator = new SolvaTraCollaborator(contact, item.Permissions);
					res.Add(curCollaborator);
				}
			}

			return res;
		}


		public CollaboratorsList()
		{
			m_sharedControls = new List<CollaboratorItem>();
			InitializeComponent();
		}

		/// <summary>
		/// Appends to the existing rows rather than replacing them; Refresh calls ClearAll first to
		/// get a fresh list. Each collaborator is read through its first email, so at least one
		/// must be present.
		/// </summary>
		public void SetCollaborators(SolvaTraCollaborator[] collaborators, ISolvaTraServiceProvider provider, bool includeOwnersAndSelf)
		{
			// The provider is kept for Refresh even when null or empty input returns early.
			m_currentLiveProvider = provider;

			if (collaborators == null || collaborators.Length == 0)
			{
				return;
			}

			foreach (SolvaTraCollaborator collab in collaborators)
			{
				// If the collaborator doesn't already exist or the owner isn't to include in the list, add them.
				bool collaboratorExists = false;
				foreach (CollaboratorItem cp in m_sharedControls)
				{
					// Exact, case-sensitive match, unlike AddSyncCollaborators, which ignores
					// case.
					if (cp.Email == collab.Contact.Emails[0].Address)
					{
						collaboratorExists = true;
					}
				}

				if (!collaboratorExists)
				{
					// Add the collaborator if the owner hasn't been filtered out OR the
					// collaborator has permissions to make changes and they aren't the owner.
					if (includeOwnersAndSelf || (collab.Permissions != SolvaTraPremissions.NoPermissions && collab.Contact.Emails[0].Address != provider.AccountName))
					{
						CollaboratorItem newCtrl = AddNewSharedControl();
						newCtrl.Email = collab.Contact.Emails[0].Address;

						// A collaborator with NoPermissions, or one whose address is the
						// provider's own account, still gets a row when includeOwnersAndSelf is
						// true, but its permission control is disabled.
						bool shouldDisable = (collab.Permissions == SolvaTraPremissions.NoPermissions || newCtrl.Email == provider.AccountName);
						newCtrl.SetPermission(collab, shouldDisable);
					}
				}
			}

			if (ItemCountChanged != null)
			{
				ItemCountChanged(GetSyncEmails().Count);
			}
		}

		public void ShowCircle(bool show)
		{
			m_circle.Visible = show;
		}

		/// <summary>
		/// Index and TabIndex take the current count, so the new row is last; e.g. after a row at
		/// Top 5 with height 30 the next one goes to Top 35, while the first row sits at Top 5 with
		/// the control's width.
		/// </summary>
		public CollaboratorItem AddNewSharedControl()
		{
			CollaboratorItem newControl = new CollaboratorItem(m_sharedControls.Count, m_contactProviders) { TabIndex = m_sharedControls.Count };

			newControl.OnDeleted += m_sc_OnDeleted;
			newControl.ContactTextChanged += m_sc_ContactTextChanged;

			if (m_sharedControls.Count != 0)
			{
				newControl.Top = m_sharedControls[m_sharedControls.Count - 1].Top + m_sharedControls[m_sharedControls.Count - 1].Height;
				// Later rows copy the first row's width so the column stays even after anchored
				// resizing.
				newControl.Width = m_sharedControls[0].Width;
			}
			else
			{
				newControl.Top = 5;
				newControl.Width = Width;
			}

			newControl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;

			m_sharedControls.Add(newControl);
			m_panel.Controls.Add(newControl);

			newControl.PopulateContactsList();
			if (ItemCountChanged != null)
			{
				ItemCountChanged(GetSyncEmails().Count);
			}

			return newControl;
		}

		private static ISolvaTraContactProvider[] GetContactProviders(IEnumerable<ISolvaTraServiceProvider> providers)
		{
			List<ISolvaTraContactProvider> res = new List<ISolvaTraContactProvider>();
			foreach (ISolvaTraServiceProvider provider in providers)
			{
				// Providers with no contact source are skipped, and a source shared by several
				// providers is taken once, so the array can be shorter than the provider list or empty.
				ISolvaTraContactProvider contactProvider = provider.GetContactProvider();
				if (contactProvider != null && !res.Contains(contactProvider))
				{
					res.Add(contactProvider);
				}	
			}
			return res.ToArray();
		}

		/// <summary>
		/// A row raises this with its own Index. The remaining rows are restacked from Top 5 and
		/// renumbered; deleting index 1 of three moves the old index 2 to index 1, just below row
		/// 0.
		/// </summary>
		private void m_sc_OnDeleted(int index)
		{
			m_sharedControls[index].Dispose();
			m_sharedControls.RemoveAt(index);
			int top = 5;
			int count = 0;
			foreach (CollaboratorItem cp in m_sharedControls)
			{
				cp.Top = top;
				top = cp.Top + cp.Height;
				cp.Index = count++;
			}

			if (ItemCountChanged != null)
			{
				ItemCountChanged(GetSyncEmails().Count);
			}
		}

		/// <summary>
		/// Feeds both the ItemCountChanged count and the Add dialog's starting selection.
		/// </summary>
		private List<SolvaTraEmail> GetSyncEmails()
		{
			List<SolvaTraEmail> emails = new List<SolvaTraEmail>();
			foreach (CollaboratorItem cp in m_sharedControls)
			{
				// truncate empty emails
				if (String.Compare(String.Empty, cp.Email.Trim()) != 0)
				{
					SolvaTraEmail newEmail = new SolvaTraEmail { Address = cp.Email.Trim() };
					emails.Add(newEmail);
				}
			}
			return emails;
		}

		/// <summary>
		/// Addresses already shown are skipped ignoring case; new rows get Read permission with the
		/// permission control enabled.
		/// </summary>
		private void AddSyncCollaborators(IEnumerable<SolvaTraEmail> emails)
		{
			List<SolvaTraEmail> existingEmails = GetSyncEmails();
			foreach (SolvaTraEmail syncEmail in emails)
			{
				if (!existingEmails.Any(existing => existing.Address.Equals(syncEmail.Address, StringComparison.OrdinalIgnoreCase)))
				{
					AddNewSharedControl();
					m_sharedControls[m_sharedControls.Count - 1].Email = syncEmail.Address;
					m_sharedControls[m_sharedControls.Count - 1].SetPermission(new SolvaTraCollaborator(null, SolvaTraPremissions.Read), false);
				}
			}
		}

		/// <summary>
		/// The current addresses go to the dialog by ref and may come back changed; only on OK are
		/// the returned ones that are not yet shown appended, and cancelling leaves the rows
		/// untouched.
		/// </summary>
		private void m_btnAdd_Click(object sender, EventArgs e)
		{
			List<SolvaTraEmail> savedEmails = GetSyncEmails();
			ContactsListForm all = new ContactsListForm();

			DialogResult result = all.ShowDialog(m_contactProviders, ref savedEmails);
			if (result == DialogResult.OK)
			{
				AddSyncCollaborators(savedEmails);
			}
		}
		
		private void CollaboratorsList_Resize(object sender, EventArgs e)
		{
		
		}

		private void m_btnNew_Click(object sender, EventArgs e)
		{
			AddNewSharedControl();
		}

		/// <summary>
		/// The fetch runs under a wait form; if it throws or returns null, an error is shown and
		/// the existing rows stay. Only on success are the rows cleared and rebuilt, including
		/// owners and self.
		/// </summary>
		private void m_btnRefresh_Click(object sender, EventArgs e)
		{
			Exception exception;
			List<SolvaTraCollaborator> collaborators = null;
			exception = WaitFormHandler.RunWithWaitForm(GalriTo.Instance.GetStringResource(SolvaTraResourceNames.FileLockingStatusUpdating), delegate
				{
					collaborators = m_currentLiveProvider.GetFileCollaborators(m_fileMetadata);
				});

			if (exception != null || collaborators == null)
			{
				MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource(SolvaTraResourceNames.SharePointMetadataRetrieveFailedError));
				return;
			}

			ClearAll();

			SetCollaborators(collaborators.ToArray(), m_currentLiveProvider, true);
		}

		/// <summary>
		/// Raised by a row as its text changes, so the count tracks typing.
		/// </summary>
		private void m_sc_ContactTextChanged()
		{
			if (ItemCountChanged != null)
			{
                ItemCountChanged(GetSyncEmails().Count);
			}
		}

	    protected override void Dispose(bool disposing)
	    {
	        if (disposing && (components != null))
	        {
	            components.Dispose();
	        }
	        base.Dispose(disposing);
	    }

		/// <summary>
		/// Lays out the panel, the loading circle, three buttons and the label at design positions
		/// with DPI scaling; the circle starts hidden until ShowCircle(true).
		/// </summary>
		private void InitializeComponent()
		{
			this.m_panel = new Panel();
			this.m_circle = new LoadingCircle();
			this.m_btnAdd = new Button();
			this.m_btnRemove = new Button();
			this.m_btnRefresh = new Button();
			this.m_lbl = new LabelControl();
			this.m_panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_panel
			// 
			this.m_panel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.m_panel.AutoScroll = true;
			this.m_panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.m_panel.BackColor = Color.White;
			this.m_panel.BorderStyle = BorderStyle.FixedSingle;
			this.m_panel.Controls.Add(this.m_circle);
			this.m_panel.Location = new Point(4, 20);
			this.m_panel.Name = ResourceStrings.d.nWiFWyZDv(676);
			this.m_panel.Size = new Size(469, 253);
			this.m_panel.TabIndex = 0;
			this.m_panel.TabStop = true;
			// 
			// m_circle
			// 
			this.m_circle.Active = true;
			this.m_circle.Anchor = AnchorStyles.None;
			this.m_circle.BackColor = SystemColors.Window;
			this.m_circle.Color = Color.Green;
			this.m_circle.InnerCircleRadius = 5;
			this.m_circle.Location = new Point(202, 98);
			this.m_circle.Name = ResourceStrings.d.nWiFWyZDv(718);
			this.m_circle.NumberSpoke = 12;
			this.m_circle.OuterCircleRadius = 11;
			this.m_circle.RotationSpeed = 120;
			this.m_circle.Size = new Size(45, 50);
			this.m_circle.SpokeThickness = 2;
			this.m_circle.StylePreset = LoadingCircle.StylePresets.MacOSX;
			this.m_circle.TabIndex = 4;
			this.m_circle.Text = ResourceStrings.d.nWiFWyZDv(756);
			this.m_circle.Visible = false;
			// 
			// m_btnAdd
			// 
			this.m_btnAdd.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.m_btnAdd.Location = new Point(78, 279);
			this.m_btnAdd.Name = ResourceStrings.d.nWiFWyZDv(788);
			this.m_btnAdd.Size = new Size(68, 25);
			this.m_btnAdd.TabIndex = 2;
			this.m_btnAdd.Text = ResourceStrings.d.nWiFWyZDv(828);
			this.m_btnAdd.UseVisualStyleBackColor = true;
			this.m_btnAdd.Click += new EventHandler(this.m_btnAdd_Click);
			// 
			// m_btnRemove
			// 
			this.m_btnRemove.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.m_btnRemove.Location = new Point(4, 279);
			this.m_btnRemove.Name = ResourceStrings.d.nWiFWyZDv(846);
			this.m_btnRemove.Size = new Size(68, 25);
			this.m_btnRemove.TabIndex = 1;
			this.m_btnRemove.Text = ResourceStrings.d.nWiFWyZDv(870);
			this.m_btnRemove.UseVisualStyleBackColor = true;
			this.m_btnRemove.Click += new EventHandler(this.m_btnNew_Click);
			// 
			// m_btnRefresh
			// 
			this.m_btnRefresh.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.m_btnRefresh.Location = new Point(152, 279);
			this.m_btnRefresh.Name = ResourceStrings.d.nWiFWyZDv(882);
			this.m_btnRefresh.Size = new Size(68, 25);
			this.m_btnRefresh.TabIndex = 3;
			this.m_btnRefresh.Text = ResourceStrings.d.nWiFWyZDv(914);
			this.m_btnRefresh.UseVisualStyleBackColor = true;
			this.m_btnRefresh.Click += new EventHandler(this.m_btnRefresh_Click);
			// 
			// m_lbl
			// 
			this.m_lbl.Location = new Point(4, 4);
			this.m_lbl.Name = ResourceStrings.d.nWiFWyZDv(934);
			this.m_lbl.Size = new Size(292, 13);
			this.m_lbl.TabIndex = 4;
			this.m_lbl.Text = ResourceStrings.d.nWiFWyZDv(968);
			// 
			// CollaboratorsList
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = Color.Transparent;
			this.Controls.Add(this.m_panel);
			this.Controls.Add(this.m_btnRefresh);
			this.Controls.Add(this.m_btnRemove);
			this.Controls.Add(this.m_btnAdd);
			this.Controls.Add(this.m_lbl);
			this.Font = new Font(ResourceStrings.d.nWiFWyZDv(1090), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.Name = ResourceStrings.d.nWiFWyZDv(1106);
			this.Size = new Size(478, 308);
			this.Resize += new EventHandler(this.CollaboratorsList_Resize);
			this.m_panel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
