using System.Windows.Forms;

namespace SolvaTra.Contacts.Forms
{
    partial class ContactsListForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContactsListForm));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.contactsImages = new System.Windows.Forms.ImageList(this.components);
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.cmbContactProvider = new System.Windows.Forms.ComboBox();
            this.lblSelectContactProvider = new System.Windows.Forms.Label();
            this.lblLoadContactsText = new System.Windows.Forms.Label();
            this.circle = new SolvaTra.Common.LoadingCircle();
            this.lblNoContactsMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView1.CheckBoxes = true;
            this.treeView1.FullRowSelect = true;
            this.treeView1.ImageIndex = 1;
            this.treeView1.ImageList = this.contactsImages;
            this.treeView1.Location = new System.Drawing.Point(3, 33);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.ShowLines = false;
            this.treeView1.ShowPlusMinus = false;
            this.treeView1.Size = new System.Drawing.Size(362, 288);
            this.treeView1.TabIndex = 0;
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterExpand);
            // 
            // contactsImages
            // 
            this.contactsImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("contactsImages.ImageStream")));
            this.contactsImages.TransparentColor = System.Drawing.Color.Transparent;
            this.contactsImages.Images.SetKeyName(0, "emailAddress.jpg");
            this.contactsImages.Images.SetKeyName(1, "groupsIcon.jpg");
            this.contactsImages.Images.SetKeyName(2, "AddressbookUserIcon.jpg");
            this.contactsImages.Images.SetKeyName(3, "emailAddress.jpg");
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(290, 326);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(214, 326);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // cmbContactProvider
            // 
            this.cmbContactProvider.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbContactProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbContactProvider.FormattingEnabled = true;
            this.cmbContactProvider.Items.AddRange(new object[] {
            "All"});
            this.cmbContactProvider.Location = new System.Drawing.Point(55, 6);
            this.cmbContactProvider.Name = "cmbContactProvider";
            this.cmbContactProvider.Size = new System.Drawing.Size(171, 21);
            this.cmbContactProvider.TabIndex = 7;
            this.cmbContactProvider.SelectedIndexChanged += new System.EventHandler(this.cbContactProvider_SelectedIndexChanged);
            // 
            // lblSelectContactProvider
            // 
            this.lblSelectContactProvider.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSelectContactProvider.AutoSize = true;
            this.lblSelectContactProvider.Location = new System.Drawing.Point(2, 9);
            this.lblSelectContactProvider.Name = "lblSelectContactProvider";
            this.lblSelectContactProvider.Size = new System.Drawing.Size(50, 13);
            this.lblSelectContactProvider.TabIndex = 8;
            this.lblSelectContactProvider.Text = "Sources:";
            // 
            // lblLoadContactsText
            // 
            this.lblLoadContactsText.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblLoadContactsText.BackColor = System.Drawing.SystemColors.Window;
            this.lblLoadContactsText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLoadContactsText.Location = new System.Drawing.Point(55, 42);
            this.lblLoadContactsText.Name = "lblLoadContactsText";
            this.lblLoadContactsText.Size = new System.Drawing.Size(302, 106);
            this.lblLoadContactsText.TabIndex = 9;
            this.lblLoadContactsText.Text = "     Loading Contact...";
            this.lblLoadContactsText.Visible = false;
            // 
            // circle
            // 
            this.circle.Active = true;
            this.circle.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.circle.BackColor = System.Drawing.Color.White;
            this.circle.Color = System.Drawing.Color.Green;
            this.circle.InnerCircleRadius = 5;
            this.circle.Location = new System.Drawing.Point(7, 42);
            this.circle.Name = "circle";
            this.circle.NumberSpoke = 12;
            this.circle.OuterCircleRadius = 11;
            this.circle.RotationSpeed = 120;
            this.circle.Size = new System.Drawing.Size(45, 50);
            this.circle.SpokeThickness = 2;
            this.circle.StylePreset = SolvaTra.Common.LoadingCircle.StylePresets.MacOSX;
            this.circle.TabIndex = 10;
            this.circle.Text = "     Loading Contact...";
            // 
            // lblNoContactsMessage
            // 
            this.lblNoContactsMessage.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblNoContactsMessage.BackColor = System.Drawing.SystemColors.Window;
            this.lblNoContactsMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNoContactsMessage.Location = new System.Drawing.Point(37, 161);
            this.lblNoContactsMessage.Name = "lblNoContactsMessage";
            this.lblNoContactsMessage.Size = new System.Drawing.Size(294, 33);
            this.lblNoContactsMessage.TabIndex = 11;
            this.lblNoContactsMessage.Text = "No contacts were found.";
            this.lblNoContactsMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblNoContactsMessage.Visible = false;
            // 
            // ContactsListForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(369, 355);
            this.Controls.Add(this.lblNoContactsMessage);
            this.Controls.Add(this.circle);
            this.Controls.Add(this.lblLoadContactsText);
            this.Controls.Add(this.lblSelectContactProvider);
            this.Controls.Add(this.cmbContactProvider);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.treeView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(385, 300);
            this.Name = "ContactsListForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Contacts";
            this.Shown += new System.EventHandler(this.ContactsListForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private TreeView treeView1;
        private Button btnCancel;
        private Button btnOk;
        private ImageList contactsImages;
        private ComboBox cmbContactProvider;
        private Label lblSelectContactProvider;
        private Label lblLoadContactsText;
        private Common.LoadingCircle circle;
        private Label lblNoContactsMessage;
    }
}
