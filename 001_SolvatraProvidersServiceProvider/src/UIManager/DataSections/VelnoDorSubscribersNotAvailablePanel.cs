/*
 * Fixed placeholder section shown when a document has no subscriber information, holding a message
 * and an "Invite users" link. SetData accepts any section data and returns true without touching
 * the controls, so the content comes only from InitializeComponent. Clicking the link asks the
 * provider given to the constructor to open subscriber notification settings for the current user.
 * Resizing the panel stretches the message label to the panel's full width.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects.DataSections;
using SolvaTra.Common.Utilities;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager.DataSections
{
    public class VelnoDorSubscribersNotAvailablePanel : UserControl, ISolvaTraSectionPanel
    {
        /// <summary>
        /// The link handler uses this provider, not the one passed to SetData.
        /// </summary>
        private readonly VelnoDorServiceProvider serviceProvider;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.LinkLabel linkLabelInviteUsers;
        private DevExpress.XtraEditors.LabelControl labelControlMessage;
        private Image groupIcon;

        /// <summary>
        /// Initializes a new instance of the <see cref="VelnoDorSubscribersNotAvailablePanel"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public VelnoDorSubscribersNotAvailablePanel(VelnoDorServiceProvider serviceProvider)
        {
            // The link handler is the only user of the provider, so without this check a null one
            // would surface only on the first click.
            ArgChecker.AssertArgNotNull(serviceProvider, "serviceProvider");

            InitializeComponent();

            this.serviceProvider = serviceProvider;
        }


        #region ISolvaTraSectionPanel Members

        /// <summary>
        /// Setdatas the specified section data.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns></returns>
        public bool SetData(ISolvaTraSectionData sectionData, ISolvaTraServiceProvider serviceProvider)
        {
            // Both arguments are ignored and the result is always true.
            return true;
        }

        #endregion


        #region ISolvaTraSectionPanel Members

        /// <summary>
        /// Gets or sets the group icon.
        /// </summary>
        /// <value>The group icon.</value>
        public Image GroupIcon
        {
            get { return groupIcon; }
            set { groupIcon = value; }
        }

        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <value>The control.</value>
        public UserControl Control
        {
            get { return this; }
        }

        /// <summary>
        /// Handles the Click event of the linkLabelInviteUsers control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void linkLabelInviteUsers_Click(object sender, EventArgs e)
        {
            // CurrentUserId is read when the link is clicked, not when the panel is built.
            this.serviceProvider.OpenSubscriberNotificationSettings(
                this.serviceProvider.CurrentUserId, true);
        }

        #endregion

        /// <summary>
        /// Handles the Resize event of the VelnoDorSubscribersNotAvailablePanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CentralDeskstopSubscribersNotAvailablePanel_Resize(object sender, EventArgs e)
        {
            // The label's AutoSizeMode is Vertical, so fixing Left and Width here lets the message
            // wrap to the panel width and the label grow in height.
            this.labelControlMessage.Left = 0;
            this.labelControlMessage.Width = this.Width;
        }

        protected override void Dispose(bool disposing)
        {
            // Only a non-null designer container is disposed, before the base control releases its
            // own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the message label at (7,5) with the link below it at (4,47); the Resize handler
        /// later re-anchors the label at the left edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.linkLabelInviteUsers = new System.Windows.Forms.LinkLabel();
            this.labelControlMessage = new DevExpress.XtraEditors.LabelControl();
            this.SuspendLayout();
            this.linkLabelInviteUsers.AutoSize = true;
            this.linkLabelInviteUsers.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.linkLabelInviteUsers.Location = new System.Drawing.Point(4, 47);
            this.linkLabelInviteUsers.Name = "linkLabelInviteUsers";
            this.linkLabelInviteUsers.Size = new System.Drawing.Size(95, 16);
            this.linkLabelInviteUsers.TabIndex = 3;
            this.linkLabelInviteUsers.TabStop = true;
            this.linkLabelInviteUsers.Text = "Invite users";
            this.linkLabelInviteUsers.Click += new System.EventHandler(this.linkLabelInviteUsers_Click);
            this.labelControlMessage.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.labelControlMessage.Appearance.Options.UseFont = true;
            this.labelControlMessage.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControlMessage.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.BottomLeft;
            this.labelControlMessage.LineLocation = DevExpress.XtraEditors.LineLocation.Center;
            this.labelControlMessage.LineOrientation = DevExpress.XtraEditors.LabelLineOrientation.Horizontal;
            this.labelControlMessage.Location = new System.Drawing.Point(7, 5);
            this.labelControlMessage.Margin = new System.Windows.Forms.Padding(10);
            this.labelControlMessage.Name = "labelControlMessage";
            this.labelControlMessage.Size = new System.Drawing.Size(240, 32);
            this.labelControlMessage.TabIndex = 2;
            this.labelControlMessage.Text = "Subscriber information is not available for this document. Invite users to subscribe to it.";
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.linkLabelInviteUsers);
            this.Controls.Add(this.labelControlMessage);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.Margin = new System.Windows.Forms.Padding(10);
            this.Name = "VelnoDorSubscribersNotAvailablePanel";
            this.Size = new System.Drawing.Size(243, 66);
            this.Resize += new System.EventHandler(this.CentralDeskstopSubscribersNotAvailablePanel_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
