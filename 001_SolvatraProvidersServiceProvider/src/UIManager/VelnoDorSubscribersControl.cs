/*
 * Shows the members of a space as a checkbox list and turns the checked rows into read-only
 * collaborators for an item. SetSubscribers(fileMetadata) fetches the item's subscribers in the
 * background. If the space differs from the one on screen, or its member list never finished
 * loading, it then fetches the space members and rebuilds the list; otherwise it only updates
 * which rows are checked. Each background call is tagged with a fresh GUID kept in _currentGuid,
 * and any callback whose tag no longer matches is ignored, so only the newest request touches the
 * list. Callbacks run on worker threads, so UI changes go through CommonUtilities.InvokeAction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows.Forms;
using System.Xml.Linq;

using SolvaTra.Common.Objects;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Utilities;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    public class VelnoDorSubscribersControl : CollaboratorsControl
    {
        /// <summary>
        /// Tag of the newest background request, passed to BeginInvoke as AsyncState;
        /// SetSubscribersFromSpace replaces it, which also discards a subscriber fetch still in
        /// flight.
        /// </summary>
        private string _currentGuid;
        private Action<int> notifyItemCountChanged;
        /// <summary>
        /// Space whose members fill the list; ClearList sets it to null so the next SetSubscribers
        /// call counts as a space change.
        /// </summary>
        private string _currentSpaceId;
        /// <summary>
        /// Set when a member load starts and cleared only in UpdateList, so a failed or discarded
        /// load makes SetSubscribers(fileMetadata) reload members even for the same space id.
        /// </summary>
        private bool _spaceMembersPending;

        /// <summary>
        /// Both accessors use a compare-exchange retry loop: read the current delegate, combine or
        /// remove, and retry if another thread changed the field in between, so concurrent
        /// subscriptions are not lost.
        /// </summary>
        public override event Action<int> ItemCountChanged
        {
            add
            {
                System.Action<int> obj_name;
                System.Action<int> value_name;

                do
                {
                    obj_name = this.notifyItemCountChanged;
                    value_name = (System.Action<int>)Delegate.Combine(obj_name, value);
                } while(System.Threading.Interlocked.CompareExchange<Action<int>>(ref this.notifyItemCountChanged, value_name, obj_name) != obj_name);
            }

            remove
            {
                System.Action<int> obj_name;
                System.Action<int> value_name;

                do
                {
                    obj_name = this.notifyItemCountChanged;
                    value_name = (System.Action<int>)Delegate.Remove(obj_name, value);
                } while(System.Threading.Interlocked.CompareExchange<Action<int>>(ref this.notifyItemCountChanged, value_name, obj_name) != obj_name);
            }
        }

        /// <summary>
        /// Every checked row becomes a collaborator with Read permission, built from the
        /// SolvaTraContact in its Tag; with nothing checked the array is empty, which
        /// AllowEmptyCollaborators accepts.
        /// </summary>
        public override SolvaTraCollaborator[] SelectedCollaborators
        {
            get 
            {
                List<SolvaTraCollaborator> collaborators = new List<SolvaTraCollaborator>();

                foreach (ListViewItem item in this.subscribersListView.CheckedItems)
                {
                    collaborators.Add(new SolvaTraCollaborator((SolvaTraContact)item.Tag, SolvaTraPremissions.Read)); 
                }

                return collaborators.ToArray();
            }
        }

        public override bool IncludeAuthorInCollaborators
        {
            get 
            {
                return true;
            }
        }

        public override bool AllowEmptyCollaborators
        {
            get
            {
                return true;
            }
        }

        public VelnoDorSubscribersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only fileMetadata is used; with null metadata the list is left as it is.
        /// </summary>
        public override void Initialize(ISolvaTraServiceProvider[] providers, ISolvaTraServiceProvider provider, SolvaTraFileMetadata fileMetadata)
        {
            if (fileMetadata != null)
            {
                this.SetSubscribers(fileMetadata);
            }
        }

        public void SetSubscribers(SolvaTraFileMetadata fileMetadata)
        {
            ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");

            bool spaceChanged = false;

            var spaceId = fileMetadata.GetSpaceId();

            // Example: on the first call _currentSpaceId is null, so space "A" counts as changed;
            // if that member load then fails, the pending flag stays true and the next call for
            // "A" reloads members again.
            if (_currentSpaceId != spaceId || _spaceMembersPending)
            {
                _currentSpaceId = spaceId;
                _spaceMembersPending = true;
                spaceChanged = true;
            }


            // The cast throws InvalidCastException if the metadata belongs to another provider
            // type.
            var provider = (VelnoDorServiceProvider)fileMetadata.Provider;

            var getSubscribersFunc = new Func<SolvaTraContact[]>(() => provider.GetSubscribers(fileMetadata));

            this._currentGuid = Guid.NewGuid().ToString();

            this.SetLoading(true);
            // The callback runs on a worker thread once the fetch completes; the GUID passed as
            // state identifies which request it belongs to.
            getSubscribersFunc.BeginInvoke(
                result =>
                {
                    // A newer SetSubscribers or SetSubscribersFromSpace call has replaced
                    // _currentGuid, so this result is stale and dropped without calling EndInvoke.
                    if (result.AsyncState == null || _currentGuid != result.AsyncState.ToString())
                        return;

                    try
                    {
                        var subscribers = getSubscribersFunc.EndInvoke(result)
                                                            .Select(subscriber => subscriber.Id)
                                                            .ToArray();

                        // Same space: the existing rows are only rechecked on the UI thread;
                        // otherwise the list is rebuilt from the space members, with these ids
                        // checked.
                        if (!spaceChanged)
                        {
                            CommonUtilities.InvokeAction(this, () => this.UpdateCheckStates(subscribers));
                        }
                        else
                        {
                            this.SetSubscribersFromSpace(provider, subscribers);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerManager.Logger.Error("SetSubscribers", ex);
                        MessageBoxHandler.ShowError("An error occured while retrieving item members: {0}", ex.Message);
                    }
                    finally
                    {
                        this.SetLoading(false);
                    }
                }, _currentGuid);
        }

        /// <summary>
        /// Folder variant: no item subscribers exist yet, so only the current user is pre-checked.
        /// Unlike the metadata overload it ignores _spaceMembersPending and calls UpdateCheckStates
        /// on the caller's thread.
        /// </summary>
        public void SetSubscribers(SolvaTraFolder folder, ISolvaTraServiceProvider provider)
        {
            ArgChecker.AssertArgNotNull(folder, "folder");
            ArgChecker.AssertArgNotNull(provider, "solvaTraServiceProvider");

            var spaceId = folder.GetSpaceId();
            var velnoDorSp = (VelnoDorServiceProvider)provider;

            if (_currentSpaceId != spaceId)
            {
                _currentSpaceId = spaceId;
                _spaceMembersPending = true;

                SetSubscribersFromSpace(velnoDorSp, new[] { velnoDorSp.CurrentUserId });
            }
            else
            {
                UpdateCheckStates(new[] { velnoDorSp.CurrentUserId });
            }
        }

        /// <summary>
        /// Unchecks only the checked rows; each change raises ItemChecked, so ItemCountChanged
        /// fires once per row.
        /// </summary>
        public override void ClearAll()
        {
            foreach (ListViewItem item in this.subscribersListView.CheckedItems)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// Forgetting the space id forces the next SetSubscribers call to reload members instead of
        /// only rechecking rows.
        /// </summary>
        public void ClearList()
        {
            this._currentSpaceId = null;

            this.subscribersListView.Clear();
        }

        /// <summary>
        /// A row ends up checked only when its contact id appears in the array; every other row is
        /// unchecked. A null array throws when the list has rows.
        /// </summary>
        public void UpdateCheckStates(string[] fileSubscriberIds)
        {
            foreach (ListViewItem subscriberItem in this.subscribersListView.Items)
            {
                subscriberItem.Checked = 
                    fileSubscriberIds.Any(id => ((SolvaTraContact)subscriberItem.Tag).Id == id);
            }
        }

        public override void EnableControls(bool enabled)
        {
            this.subscribersListView.Enabled = enabled;
            this.selectAll.Enabled = enabled;
            this.clearAll.Enabled = enabled;
        }

        public override bool ValidateControl()
        {
            return true;
        }

        /// <summary>
        /// Clears the list at once, then loads members for _currentSpaceId and checks those in
        /// subscribersIds. Taking a new GUID here invalidates any callback still pending from an
        /// earlier request.
        /// </summary>
        private void SetSubscribersFromSpace(VelnoDorServiceProvider serviceProvider, string[] subscribersIds)
        {
            CommonUtilities.InvokeAction(this, () => this.subscribersListView.Clear());

            SetLoading(true);

            // The lambda reads _currentSpaceId when it runs on the worker thread, not when it is
            // created.
            var getSpaceMembersFunc = new Func<SolvaTraContact[]>(() => serviceProvider.GetSpaceMembers(_currentSpaceId));

            _currentGuid = Guid.NewGuid().ToString();
            getSpaceMembersFunc.BeginInvoke(
            result =>
                {
                    if (result.AsyncState == null || _currentGuid != result.AsyncState.ToString())
                        return;

                    try
                    {
                        var contacts = getSpaceMembersFunc.EndInvoke(result);

                        CommonUtilities.InvokeAction(this, () => this.UpdateList(contacts, subscribersIds));
                    }
                    catch (Exception ex)
                    {
                        LoggerManager.Logger.Error("GetSpaceMembers", ex);
                        MessageBoxHandler.ShowError("An error occured while updating subscribers: {0}", ex.Message);
                    }
                    finally
                    {
                        this.SetLoading(false);
                    }
                }, this._currentGuid);
        }

        /// <summary>
        /// The spinner and the list are shown alternately, and the select and clear links are
        /// disabled while loading.
        /// </summary>
        private void SetLoading(bool show)
        {
            CommonUtilities.InvokeAction(this.loadingCircle, () => loadingCircle.Visible = show);
            CommonUtilities.InvokeAction(this.subscribersListView, () => this.subscribersListView.Visible = !show);
            CommonUtilities.InvokeAction(this.clearAll, () => this.clearAll.Enabled = !show);
            CommonUtilities.InvokeAction(this.selectAll, () => this.selectAll.Enabled = !show);
        }

        /// <summary>
        /// Runs on the UI thread; clearing the pending flag here is what marks the space members as
        /// loaded.
        /// </summary>
        private void UpdateList(SolvaTraContact[] contacts, string[] subscribersIds)
        {
            this.subscribersListView.Clear();
            this._spaceMembersPending = false;
            
            foreach (var subscriber in contacts)
            {
                // The indexes match imageList1: 0 is the internal-user icon and 1 the external
                // one; contacts that are not VelnoDorContact get the internal icon.
                var iconIndex = 0;

                if (subscriber is VelnoDorContact && !((VelnoDorContact)subscriber).IsInternal)
                {
                    iconIndex = 1;
                }

                this.subscribersListView.Items.Add(new ListViewItem(subscriber.Name)
                                                       {
                                                           ImageIndex = iconIndex,
                                                           Tag = subscriber,
                                                           Checked = subscribersIds.Contains(subscriber.Id)
                                                       });
            }
        }

        /// <summary>
        /// Reports the number of checked rows after every check change, including those made by
        /// code.
        /// </summary>
        private void subscribersListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (this.notifyItemCountChanged != null)
                this.notifyItemCountChanged(this.subscribersListView.CheckedItems.Count);
        }

        /// <summary>
        /// Checks every row, raising ItemChecked for each change.
        /// </summary>
        private void selectAllLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (ListViewItem item in this.subscribersListView.Items)
            {
                item.Checked = true;
            }
        }

        private void clearAllLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (ListViewItem item in this.subscribersListView.Items)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns imageList1.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null)) this.components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer Generated Code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;        

        /// <summary> 
        /// Method required for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelnoDorSubscribersControl));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.listPanel = new System.Windows.Forms.Panel();
            this.loadingCircle = new SolvaTra.Common.LoadingCircle();
            this.subscribersListView = new System.Windows.Forms.ListView();
            this.clearAll = new System.Windows.Forms.LinkLabel();
            this.selectAll = new System.Windows.Forms.LinkLabel();
            this.lblSubscribers = new System.Windows.Forms.Label();
            this.listPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "InternalUser.ico");
            this.imageList1.Images.SetKeyName(1, "ExternalUser.ico");
            // 
            // listPanel
            // 
            this.listPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.listPanel.BackColor = System.Drawing.Color.White;
            this.listPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listPanel.Controls.Add(this.loadingCircle);
            this.listPanel.Controls.Add(this.subscribersListView);
            this.listPanel.Location = new System.Drawing.Point(4, 30);
            this.listPanel.Margin = new System.Windows.Forms.Padding(9);
            this.listPanel.Name = "listPanel";
            this.listPanel.Size = new System.Drawing.Size(293, 118);
            this.listPanel.TabIndex = 13;
            // 
            // loadingCircle
            // 
            this.loadingCircle.Active = true;
            this.loadingCircle.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.loadingCircle.BackColor = System.Drawing.SystemColors.Window;
            this.loadingCircle.Color = System.Drawing.Color.Green;
            this.loadingCircle.InnerCircleRadius = 5;
            this.loadingCircle.Location = new System.Drawing.Point(4, 4);
            this.loadingCircle.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.loadingCircle.Name = "loadingCircle";
            this.loadingCircle.NumberSpoke = 12;
            this.loadingCircle.OuterCircleRadius = 11;
            this.loadingCircle.RotationSpeed = 120;
            this.loadingCircle.Size = new System.Drawing.Size(281, 108);
            this.loadingCircle.SpokeThickness = 2;
            this.loadingCircle.StylePreset = SolvaTra.Common.LoadingCircle.StylePresets.SafariMac;
            this.loadingCircle.TabIndex = 1;
            this.loadingCircle.Visible = false;
            // 
            // subscribersListView
            // 
            this.subscribersListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.subscribersListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.subscribersListView.CheckBoxes = true;
            this.subscribersListView.Location = new System.Drawing.Point(4, 4);
            this.subscribersListView.Margin = new System.Windows.Forms.Padding(15);
            this.subscribersListView.Name = "subscribersListView";
            this.subscribersListView.Size = new System.Drawing.Size(281, 108);
            this.subscribersListView.SmallImageList = this.imageList1;
            this.subscribersListView.TabIndex = 0;
            this.subscribersListView.UseCompatibleStateImageBehavior = false;
            this.subscribersListView.View = System.Windows.Forms.View.List;
            this.subscribersListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.subscribersListView_ItemChecked);
            // 
            // clearAll
            // 
            this.clearAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.clearAll.AutoSize = true;
            this.clearAll.Location = new System.Drawing.Point(255, 2);
            this.clearAll.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.clearAll.Name = "clearAll";
            this.clearAll.Size = new System.Drawing.Size(47, 20);
            this.clearAll.TabIndex = 15;
            this.clearAll.TabStop = true;
            this.clearAll.Text = "Clear All";
            this.clearAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.clearAllLinkLabel_LinkClicked);
            // 
            // selectAll
            // 
            this.selectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.selectAll.AutoSize = true;
            this.selectAll.Location = new System.Drawing.Point(229, 2);
            this.selectAll.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.selectAll.Name = "selectAll";
            this.selectAll.Size = new System.Drawing.Size(26, 20);
            this.selectAll.TabIndex = 14;
            this.selectAll.TabStop = true;
            this.selectAll.Text = "All";
            this.selectAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.selectAllLinkLabel_LinkClicked);
            // 
            // lblSubscribers
            // 
            this.lblSubscribers.AutoSize = true;
            this.lblSubscribers.Location = new System.Drawing.Point(3, 2);
            this.lblSubscribers.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblSubscribers.Name = "lblSubscribers";
            this.lblSubscribers.Size = new System.Drawing.Size(211, 20);
            this.lblSubscribers.TabIndex = 12;
            this.lblSubscribers.Text = "Auto Subscribe these people:";
            // 
            // VelnoDorSubscribersControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.listPanel);
            this.Controls.Add(this.clearAll);
            this.Controls.Add(this.selectAll);
            this.Controls.Add(this.lblSubscribers);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "VelnoDorSubscribersControl";
            this.Size = new System.Drawing.Size(303, 156);
            this.listPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Panel listPanel;
        private SolvaTra.Common.LoadingCircle loadingCircle;
        /// <summary>
        /// Each row's Tag holds a SolvaTraContact, which SelectedCollaborators and
        /// UpdateCheckStates cast back.
        /// </summary>
        private System.Windows.Forms.ListView subscribersListView;
        private LinkLabel clearAll;
        private LinkLabel selectAll;
        private Label lblSubscribers;


    }
}
