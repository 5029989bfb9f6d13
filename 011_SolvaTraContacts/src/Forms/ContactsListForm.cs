/*
 * Shows a modal dialog that lists e-mail contacts and contact groups from several providers in a
 * checkbox tree, and returns the addresses the user checked. ShowDialog stores the providers and
 * the caller's current addresses. When the form is first shown, it fills the source filter and
 * starts one asynchronous contacts request and one groups request per provider. Each completion is
 * marshalled to the UI thread, adds root nodes and counts down a shared pending counter. Group
 * nodes fetch their members lazily through their own Expand, and checks on a group spread to its
 * loaded members. On OK, the checked root nodes are turned into a list of addresses with no
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace SolvaTra.Contacts.Forms
{
    using SolvaTra.Common;
    using SolvaTra.Common.Interfaces;
    using SolvaTra.Contacts.Interfaces;
    using SolvaTra.Common.Log;
    using SolvaTra.Common.Objects;
    public partial class ContactsListForm : Form
    {
        /// <summary>
        /// Root nodes hidden by the source filter. They are re-added when "All" or their own
        /// provider is chosen again, so a node is in either this list or treeView1.Nodes, not both.
        /// </summary>
        private List<TreeNode> disabledNodes = new List<TreeNode>();
        /// <summary>
        /// Set only by the ShowDialog overload before the form is shown. ContactsListForm_Shown
        /// iterates it, so showing the form any other way leaves it null and the foreach throws
        /// NullReferenceException.
        /// </summary>
        private ISolvaTraContactProvider[] contactProviders;
        /// <summary>
        /// Addresses the caller already had. markAlreadyKnownCbs uses them to pre-check matching
        /// contact nodes after each contacts batch arrives.
        /// </summary>
        private List<SolvaTraEmail> emailList;
        /// <summary>
        /// Number of outstanding asynchronous requests. It goes up by one per provider in both
        /// LoadContacts and LoadContactGroups, so 3 providers give 6. Completions count it down,
        /// and when it reaches 0 the loading indicator is hidden and the BeginUpdate from
        /// ContactsListForm_Shown is closed.
        /// </summary>
        private int loadingContactsCounter = 0;

        /// <summary>
        /// Typed delegates that let Control.Invoke run the completion work on the UI thread with
        /// the event arguments.
        /// </summary>
        private delegate void ContactGroupsCompletedCallback(GetContactGroupsCompletedEventArgs e);
        private delegate void ContactsCompletedCallback(GetContactsCompletedEventArgs e);

        public ContactsListForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Blocks in base.ShowDialog until the form closes, then overwrites the caller's list
        /// through ref. On OK the list holds the checked addresses. On any other result it becomes
        /// a new empty list, not the list that was passed in.
        /// </summary>
        public DialogResult ShowDialog(ISolvaTraContactProvider[] contactProviders, ref List<SolvaTraEmail> emailsList)
        {
            this.contactProviders = contactProviders;
            emailList = emailsList;
            DialogResult res = base.ShowDialog();
            List<SolvaTraEmail> resList = new List<SolvaTraEmail>();
            if (res == DialogResult.OK)
            {
                resList = GetSelectedEmailAddresses();
            }
            emailsList = resList;
            return res;
        }
        private static bool IsElementExists(SolvaTraEmail o, IEnumerable<SolvaTraEmail> emailList)
        {
            bool isExist = false;
            foreach (SolvaTraEmail e in emailList)
            {
                if (e.Address.Equals(o.Address, StringComparison.InvariantCultureIgnoreCase))
                {
                    isExist = true;
                    break;
                }
            }
            return isExist;
        }
        /// <summary>
        /// Adds each distinct provider name after the designer's "All" item. ComboBox.Items.IndexOf
        /// uses Equals, so two providers with the same name share one entry.
        /// </summary>
        private void LoadContactProviders()
        {
            LoggerManager.Logger.Debug("Entered ContactsListForm::LoadContactProviders()");

            foreach (ISolvaTraContactProvider cp in contactProviders)
            {
                if (-1 == cmbContactProvider.Items.IndexOf(cp.ProviderName))
                {
                    cmbContactProvider.Items.Add(cp.ProviderName);
                }
            }
            // Selects "All". This can raise SelectedIndexChanged, whose index-0 branch restores
            // hidden nodes; that list is still empty at this point.
            cmbContactProvider.SelectedIndex = 0;

            LoggerManager.Logger.Debug("Exited ContactsListForm::LoadContactProviders()");
        }
        /// <summary>
        /// Starts one groups request per provider. Each request counts toward
        /// loadingContactsCounter, so the tree stays in BeginUpdate until every request, contacts
        /// included, has reported back.
        /// </summary>
        private void LoadContactGroups()
        {
            LoggerManager.Logger.Debug("Entered ContactsListForm::LoadContactGroups()");

            foreach (ISolvaTraContactProvider cp in contactProviders)
            {
                loadingContactsCounter++;
                // The provider itself is passed as the request argument, and the completion
                // handler casts e.UserToken back to a provider. It uses that provider to
                // unsubscribe and to tag the new group nodes.
                cp.GetContactGroupsCompleted += new GetContactGroupsCompletedEventHandler(cp_GetContactGroupsCompleted);
                cp.GetContactGroupsAsync(cp);
            }

            LoggerManager.Logger.Debug("Exited ContactsListForm::LoadContactGroups()");
        }

        /// <summary>
        /// Runs when a provider finishes a groups request, possibly on a worker thread. An error is
        /// only logged; the event args are still handed on, so the counter is decremented even when
        /// nothing was returned.
        /// </summary>
        void cp_GetContactGroupsCompleted(object sender, GetContactGroupsCompletedEventArgs e)
        {
            LoggerManager.Logger.Debug("Entered ContactsListForm::cp_GetContactGroupsCompleted()");

            if (e.Errors != null)
            {
                LoggerManager.Logger.Debug("Got error: " + e.Errors.Message);
            }

            ((ISolvaTraContactProvider)e.UserToken).GetContactGroupsCompleted -= new GetContactGroupsCompletedEventHandler(cp_GetContactGroupsCompleted);
            // Every completion, with or without groups and on any thread, reaches LoadContactGroups
            // on the UI thread, so the counter is decremented and the last one runs EndUpdate.
            if (this.InvokeRequired)
            {
                this.Invoke(new ContactGroupsCompletedCallback(LoadContactGroups), new object[] { e });
            }
            else
            {
                LoadContactGroups(e);
            }

            LoggerManager.Logger.Debug("Exited ContactsListForm::cp_GetContactGroupsCompleted()");
        }

        /// <summary>
        /// Runs on the UI thread. Adds the root group nodes and, as the last pending request, ends
        /// the tree update and shows the empty-tree message if no node at all was added.
        /// </summary>
        private void LoadContactGroups(GetContactGroupsCompletedEventArgs o)
        {
            LoggerManager.Logger.Debug("Entered ContactsListForm::LoadContactGroups(GetContactGroupsCompletedEventArgs o)");

            // Each group of the provider is a node; its members load when it is expanded. A failed
            // request has no groups.
            if (o.Groups != null)
            {
                foreach (SolvaTraContactsGroup group in o.Groups)
                {
                    treeView1.Nodes.Add(new SolvaTraGroupsTreeNode { Text = group.Title, Group = group, ContactProvider = (ISolvaTraContactProvider)o.UserToken });
                }
            }

            loadingContactsCounter--;

            if (loadingContactsCounter == 0)
            {
                treeView1.EndUpdate();
                lblLoadContactsText.Visible = false;
                circle.Visible = false;
                if (treeView1.Nodes.Count == 0)
                {
                    lblNoContactsMessage.Visible = true;
                }
            }

            LoggerManager.Logger.Debug("Exited ContactsListForm::LoadContactGroups(GetContactGroupsCompletedEventArgs o)");
        }

        /// <summary>
        /// Starts one contacts request per provider, subscribing before starting so a fast
        /// completion is not missed. The handler unsubscribes with an equal delegate (same target
        /// and method), which removes the subscription.
        /// </summary>
        private void LoadContacts()
        {
            LoggerManager.Logger.Debug("Entered ContactsListForm::LoadContacts()");
        
            foreach (ISolvaTraContactProvider cp in contactProviders)
            {
                loadingContactsCounter++;

                cp.GetContactsCompleted += new GetContactsCompletedEventHandler(cp_GetContactsCompleted);

                cp.GetContactsAsync(cp);
            }

            LoggerManager.Logger.Debug("Exited ContactsListForm::LoadContacts()");
        }

        /// <summary>
        /// Receives a provider's contacts result. Errors are only logged, and the display work goes
        /// through Invoke to DisplayContacts on the UI thread.
        /// </summary>
        private void cp_GetContactsCompleted(object sender, GetContactsCompletedEventArgs e)
        {
            LoggerManager.Logger.Debug("Entered ContactsListForm::cp_GetContactsCompleted(object sender, GetContactsCompletedEventArgs e)");

            if (e.Errors != null)
            {
                LoggerManager.Logger.Debug("Got error: " + e.Errors.Message);
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new ContactsCompletedCallback(DisplayContacts), new object[] { e });
            }

            ((ISolvaTraContactProvider)e.UserToken).GetContactsCompleted -= new GetContactsCompletedEventHandler(cp_GetContactsCompleted);

            LoggerManager.Logger.Debug("Exited ContactsListForm::cp_GetContactsCompleted(object sender, GetContactsCompletedEventArgs e)");
        }

        /// <summary>
        /// Adds one root node per e-mail address of each contact. A contact with two addresses
        /// gives two nodes. The root level is then sorted and the caller's known addresses are
        /// checked.
        /// </summary>
        private void DisplayContacts(GetContactsCompletedEventArgs o)
        {
            LoggerManager.Logger.Debug("Entered ContactsListForm::DisplayContacts(GetContactsCompletedEventArgs o)");

            List<SolvaTraContact> newContacts = o.Contacts;
            if (newContacts != null)
            {
                foreach (SolvaTraContact c in newContacts)
                {
                    foreach (SolvaTraEmail email in c.Emails)
                    {
                        SolvaTraContactTreeNode newContactTreeNode = new SolvaTraContactTreeNode();
                        if (c.Name.Trim().Length > 0)
                        {
                            newContactTreeNode.Text = c.Name + " (" + email.Address + ")";
                        }
                        else
                        {
                            newContactTreeNode.Text = email.Address;
                        }
                        
                        newContactTreeNode.ImageIndex = 3;
                        newContactTreeNode.Contact = c;
                        newContactTreeNode.MailAddress = email;
                        newContactTreeNode.ContactProvider = (ISolvaTraContactProvider)o.UserToken;
                        // Duplicates are dropped by exact display text among root nodes only. The
                        // same person and address from two providers therefore appears once,
                        // tagged with the provider whose result arrived first.
                        if (!IsNodeExist(newContactTreeNode.Text))
                        {
                            treeView1.Nodes.Add(newContactTreeNode);
                        }
                    }
                }
                // Sorts every root node by text, including group nodes already added by
                // LoadContactGroups.
                treeView1.Sort();
                markAlreadyKnownCbs();
            }

            loadingContactsCounter--;

            if (loadingContactsCounter == 0)
            {
                treeView1.EndUpdate();
                lblLoadContactsText.Visible = false;
                circle.Visible = false;
                if (treeView1.Nodes.Count == 0)
                {
                    lblNoContactsMessage.Visible = true;
                }
            }

            LoggerManager.Logger.Debug("Exited ContactsListForm::DisplayContacts(GetContactsCompletedEventArgs o)");
        }

        /// <summary>
        /// Search for a node with a specified value
        /// </summary>
        /// <param name="newNode"></param>
        /// <returns>true if exist</returns>
        private bool IsNodeExist(string newNode)
        {
            foreach (TreeNode node in treeView1.Nodes)
            {
                if (node.Text == newNode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs once, when the form first appears. BeginUpdate here is paired with the EndUpdate
        /// called when loadingContactsCounter drops back to 0. Both request loops start before any
        /// completion can run on the UI thread, because completions are marshalled through Invoke
        /// and wait for this handler to return.
        /// </summary>
        private void ContactsListForm_Shown(object sender, EventArgs e)
        {
            lblLoadContactsText.Visible = true;
            circle.Visible = true;
            treeView1.BeginUpdate();
            LoadContactProviders();
            LoadContacts();
            LoadContactGroups();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Double-clicking is one way a group gets expanded, since the designer turns off
        /// ShowPlusMinus. The exact runtime type must be the nested group node type; subclasses
        /// would not match.
        /// </summary>
        private void treeView1_DoubleClick(object sender, EventArgs e)
        {
            if (treeView1.SelectedNode != null &&
                    treeView1.SelectedNode.GetType() == Type.GetType("SolvaTra.Contacts.Forms.ContactsListForm+SolvaTraGroupsTreeNode"))
            {
                SolvaTraGroupsTreeNode selectedGroupTreeNode = (SolvaTraGroupsTreeNode)treeView1.SelectedNode;
                if (!selectedGroupTreeNode.Expended)
                {
                    // Calls the group node's own Expand (hidden with new), which loads members on
                    // first use. A call through a plain TreeNode reference would skip that
                    // loading.
                    selectedGroupTreeNode.Expand();
                }
            }
        }
        /// <summary>
        /// Switch between unselected and selected node images
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Contact nodes set ImageIndex 3. Copying it into SelectedImageIndex keeps their icon
            // when selected, instead of switching to the tree's SelectedImageIndex 0.
            e.Node.SelectedImageIndex = e.Node.ImageIndex;
        }

        /// <summary>
        /// Event triggered by check of a node.<br>
        /// Triggers checkboxes of all children nodes.</br>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Only group nodes spread their check state. Setting a child's Checked raises
            // AfterCheck again, but children are contact nodes, so the branch stops there.
            if (e.Node.GetType() == Type.GetType("SolvaTra.Contacts.Forms.ContactsListForm+SolvaTraGroupsTreeNode"))
            {
                foreach (TreeNode tn in e.Node.Nodes)
                {
                    // Reaches only members already loaded. Members loaded later take the group's
                    // state in LoadSolvaTraGroupsTreeNode.
                    tn.Checked = e.Node.Checked;
                }
                ((SolvaTraGroupsTreeNode)e.Node).Expand();
            }
        }

        /// <summary>
        /// Event triggers after the node is expanded. <br/>
        /// Searches for contacts within the group and triggers their checkboxes.<br/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView1_AfterExpand(object sender, TreeViewEventArgs e)
        {
            foreach (TreeNode childNode in e.Node.Nodes)
            {
                foreach (TreeNode node in treeView1.Nodes)
                {
                    if (node.GetType() == Type.GetType("SolvaTra.Contacts.Forms.ContactsListForm+SolvaTraGroupsTreeNode"))
                    {
                        if (node.Text != e.Node.Text)
                        {
                            foreach (TreeNode g in node.Nodes)
                            {
                                if (g.Text == childNode.Text && g.Checked)
                                {
                                    childNode.Checked = g.Checked;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (node.Text == childNode.Text && node.Checked)
                        {
                            childNode.Checked = node.Checked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks root nodes only. A checked group contributes every address of every member of its
        /// Group object, whatever its child nodes show. A member checked under an unchecked group
        /// is not collected. The first occurrence of an address wins, compared case-insensitively.
        /// </summary>
        private List<SolvaTraEmail> GetSelectedEmailAddresses()
        {
            List<SolvaTraEmail> resList = new List<SolvaTraEmail>();
            foreach (TreeNode node in treeView1.Nodes)
            {
                if (node.Checked)
                {
                    if (node is SolvaTraGroupsTreeNode)
                    {
                        SolvaTraGroupsTreeNode curNode = (SolvaTraGroupsTreeNode)node;
                        foreach (SolvaTraContact c in curNode.Group.Memebers)
                        {
                            foreach (SolvaTraEmail email in c.Emails)
                            {
                                if (!IsElementExists(email, resList))
                                {
                                    resList.Add(email);
                                }
                            }
                        }
                    }
                    else if (node is SolvaTraContactTreeNode && node.Checked)
                    {
                        SolvaTraContactTreeNode curNode = (SolvaTraContactTreeNode)node;
                        // A new SolvaTraEmail is built from the node's address and type rather
                        // than returning the node's own instance.
                        SolvaTraEmail email = new SolvaTraEmail(curNode.MailAddress.Address, curNode.MailAddress.SolvaTraEmailType);
                        if (!IsElementExists(email, resList))
                        {
                            resList.Add(email);
                        }
                    }
                }
            }
            return resList;
        }

        /// <summary>
        /// For each address the caller passed in, the first root contact node with the same
        /// address, ignoring case, is checked; break stops at that node. Since this runs after
        /// every contacts batch, nodes added by later batches are matched too.
        /// </summary>
        private void markAlreadyKnownCbs()
        {
            if (emailList != null)
            {
                foreach (SolvaTraEmail e in emailList)
                {
                    foreach (TreeNode node in treeView1.Nodes)
                    {
                        if (node is SolvaTraContactTreeNode)
                        {
                            if (((SolvaTraContactTreeNode)node).MailAddress != null &&
                                ((SolvaTraContactTreeNode)node).MailAddress.Address.Equals(e.Address, StringComparison.InvariantCultureIgnoreCase))
                            {
                                node.Checked = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index 0 ("All") puts every hidden node back at the end of the root list; they are not
        /// re-sorted. Otherwise, hidden nodes of the chosen provider come back first, and then
        /// every root node of another provider is moved into disabledNodes.
        /// </summary>
        private void cbContactProvider_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbContactProvider.SelectedIndex == 0)
            {
                foreach (TreeNode node in disabledNodes)
                {
                    treeView1.Nodes.Add(node);
                }
                disabledNodes.Clear();
            }
            else
            {
                // Both loops run backwards so RemoveAt does not shift the indexes not yet visited.
                // For example, with providers A and B, choosing B hides A's nodes, and then
                // choosing A restores them and hides B's.
                for (int i = disabledNodes.Count - 1; i >= 0; i--)
                {
                    // Every top-level node is cast to SolvaTraContactProviderTreeNode, so only
                    // nodes of that type may be added to the tree root.
                    if (((SolvaTraContactProviderTreeNode)disabledNodes[i]).ContactProvider.ProviderName == cmbContactProvider.SelectedItem.ToString())
                    {
                        treeView1.Nodes.Add(disabledNodes[i]);
                        disabledNodes.RemoveAt(i);
                    }
                }
                for (int i = treeView1.Nodes.Count - 1; i >= 0; i--)
                {
                    if (((SolvaTraContactProviderTreeNode)treeView1.Nodes[i]).ContactProvider.ProviderName != cmbContactProvider.SelectedItem.ToString())
                    {
                        disabledNodes.Add(treeView1.Nodes[i]);
                        treeView1.Nodes.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Root node base type that records which provider produced the node. The source filter
        /// relies on it.
        /// </summary>
        public class SolvaTraContactProviderTreeNode : TreeNode
        {
            public ISolvaTraContactProvider ContactProvider { get; set; }
        }

        /// <summary>
        /// Root node for a provider's group, drawn in bold. Its members are fetched from the
        /// provider on first expansion and then kept as child nodes.
        /// </summary>
        public class SolvaTraGroupsTreeNode : SolvaTraContactProviderTreeNode
        {
            public SolvaTraGroupsTreeNode()
            {
                NodeFont = new Font("Microsoft Sans Serif", (float)8.25, FontStyle.Bold);
            }
            private SolvaTraContactsGroup group;
            public SolvaTraContactsGroup Group
            {
                get { return group; }
                set { group = value; }
            }

            /// <summary>
            /// Becomes true only after members have been loaded. Until then, Expand issues a new
            /// request instead of opening the node.
            /// </summary>
            private bool expended;
            public bool Expended
            {
                get { return expended; }
                set { expended = value; }
            }

            /// <summary>
            /// Hides TreeNode.Expand with new, so only calls made through this type load members.
            /// The first call asks the provider for the group's contacts and returns; the node
            /// actually opens in LoadSolvaTraGroupsTreeNode.
            /// </summary>
            public new void Expand()
            {
                if (!Expended)
                {
                    TreeView.BeginUpdate();
                    TreeView.EndUpdate();
                    this.ContactProvider.GetContactsCompleted += new GetContactsCompletedEventHandler(ContactProvider_GetContactsCompleted);
                    this.ContactProvider.GetContactsAsync(this.Group, null);

                }
                else
                {
                    base.Expand();
                }

            }

            /// <summary>
            /// May run off the UI thread, hence TreeView.Invoke. If Contacts is null, nothing is
            /// added and Expended stays false, so the next Expand asks again.
            /// </summary>
            void ContactProvider_GetContactsCompleted(object sender, GetContactsCompletedEventArgs e)
            {
                this.ContactProvider.GetContactsCompleted -= new GetContactsCompletedEventHandler(ContactProvider_GetContactsCompleted);
                if (e.Contacts != null)
                {
                    TreeView.Invoke(new ContactsLoadedCallback(LoadSolvaTraGroupsTreeNode), new object[] { e });
                }

            }

            private delegate void ContactsLoadedCallback(GetContactsCompletedEventArgs e);

            /// <summary>
            /// Builds child contact nodes with the same text rule as the root contact nodes. A
            /// child starts checked when its group is checked. Children get only MailAddress, not
            /// Contact or ContactProvider.
            /// </summary>
            private void LoadSolvaTraGroupsTreeNode(GetContactsCompletedEventArgs o)
            {
                TreeView.BeginUpdate();
                List<SolvaTraContact> newContacts = o.Contacts;
                foreach (SolvaTraContact c in newContacts)
                {
                     foreach (SolvaTraEmail emailAttr in c.Emails)
                     {
                         SolvaTraContactTreeNode childContact = new SolvaTraContactTreeNode();
                         if (c.Name.Trim().Length > 0)
                         {
                             childContact.Text = c.Name + " (" + emailAttr.Address + ")";
                         }
                         else
                         {
                             childContact.Text = emailAttr.Address;
                         }
                         childContact.ImageIndex = 3;
                         if (this.Checked)
                         {
                             childContact.Checked = true;
                         }
                         childContact.MailAddress = emailAttr;
                         Nodes.Add(childContact);
                     }
                }
                TreeView.EndUpdate();
                // base.Expand raises AfterExpand, which copies checks from matching nodes
                // elsewhere onto the new children. Expended is set afterwards, so later Expand
                // calls just open the node.
                base.Expand();
                this.Expended = true;
            }
        }
        /// <summary>
        /// One node per contact address. It keeps the address it shows, used for pre-checking and
        /// for the result, and, at the root level, the contact it came from.
        /// </summary>
        public class SolvaTraContactTreeNode : SolvaTraContactProviderTreeNode
        {
            private SolvaTraContact contact;
            public SolvaTraContact Contact
            {
                get { return contact; }
                set { contact = value; }
            }

            private SolvaTraEmail mailAddress;
            public SolvaTraEmail MailAddress
            {
                get { return mailAddress; }
                set { mailAddress = value; }
            }

        }
    }
}
