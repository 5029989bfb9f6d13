/*
 * Shows the placeholder for an empty member list. It has a message label and a link that runs
 * VelnoDorAdminHelper.OpenUserIfAdmin for the provider's current user. The provider given to the
 * constructor is kept for that link.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    public class VelnoDorEmptySubscibersControl : CollaboratorsControl
    {
        private readonly VelnoDorServiceProvider serviceProvider;
        private Action<int> itemCountChanged;
        /// <summary>
        /// Subscriptions are stored in the private itemCountChanged delegate rather than in a
        /// field-like event.
        /// </summary>
        public override event Action<int> ItemCountChanged
        {
            add { itemCountChanged += value; }
            remove { itemCountChanged -= value; }
        }
        private IContainer components;
        private LinkLabel linkLabel1;
        private DevExpress.XtraEditors.LabelControl labelControl2;

        public VelnoDorEmptySubscibersControl(VelnoDorServiceProvider serviceProvider)
        {
            // A null provider is rejected before InitializeComponent runs. The link's click
            // handler reads this.serviceProvider.CurrentUserId each time it is clicked, so the
            // field must be set first.
            ArgChecker.AssertArgNotNull(serviceProvider, "serviceProvider");
            this.serviceProvider = serviceProvider;
            InitializeComponent();
        }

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
            this.linkLabel1 = new LinkLabel();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.SuspendLayout();
            // 
            // linkLabel1
            // 
            this.linkLabel1.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel1.Location = new System.Drawing.Point(28, 149);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(95, 16);
            this.linkLabel1.TabIndex = 3;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = Resources.ViewMembersLabel;
            this.linkLabel1.LinkClicked += (o, @as) => VelnoDorAdminHelper.OpenUserIfAdmin(serviceProvider.CurrentUserId, true);
            // 
            // labelControl2
            // 
            this.labelControl2.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl2.Appearance.Options.UseFont = true;
            this.labelControl2.AutoSizeMode = ((DevExpress.XtraEditors.LabelAutoSizeMode)(DevExpress.XtraEditors.LabelAutoSizeMode.Vertical));
            this.labelControl2.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.BottomLeft;
            this.labelControl2.LineLocation = DevExpress.XtraEditors.LineLocation.Right;
            this.labelControl2.LineOrientation = DevExpress.XtraEditors.LabelLineOrientation.Horizontal;
            this.labelControl2.Location = new System.Drawing.Point(31, 104);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(375, 32);
            this.labelControl2.TabIndex = 2;
            this.labelControl2.Text = Resources.NoMembersMsg;
            // 
            // collaboratorsControl1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.labelControl2);
            this.Name = "collaboratorsControl1";
            this.Size = new System.Drawing.Size(437, 298);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
