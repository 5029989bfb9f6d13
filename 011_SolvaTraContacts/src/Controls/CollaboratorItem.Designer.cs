namespace SolvaTra.Contacts.Controls
{
    partial class CollaboratorItem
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
            this.radioButtonFullAccess = new System.Windows.Forms.RadioButton();
            this.radioButtonReadOnly = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabelDelete = new System.Windows.Forms.LinkLabel();
            this.solvaTraContactPicker = new SolvaTra.Contacts.Controls.SolvaTraContactPicker();
            this.SuspendLayout();
            // 
            // radioButtonFullAccess
            // 
            this.radioButtonFullAccess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonFullAccess.AutoSize = true;
            this.radioButtonFullAccess.Checked = true;
            this.radioButtonFullAccess.Location = new System.Drawing.Point(328, 1);
            this.radioButtonFullAccess.Name = "radioButtonFullAccess";
            this.radioButtonFullAccess.Size = new System.Drawing.Size(75, 17);
            this.radioButtonFullAccess.TabIndex = 1;
            this.radioButtonFullAccess.TabStop = true;
            this.radioButtonFullAccess.Text = "Modify";
            this.radioButtonFullAccess.UseVisualStyleBackColor = true;
            // 
            // radioButtonReadOnly
            // 
            this.radioButtonReadOnly.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonReadOnly.AutoSize = true;
            this.radioButtonReadOnly.Location = new System.Drawing.Point(410, 1);
            this.radioButtonReadOnly.Name = "radioButtonReadOnly";
            this.radioButtonReadOnly.Size = new System.Drawing.Size(87, 17);
            this.radioButtonReadOnly.TabIndex = 2;
            this.radioButtonReadOnly.Text = "Read Only";
            this.radioButtonReadOnly.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.radioButtonReadOnly.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "label1";
            // 
            // linkLabelDelete
            // 
            this.linkLabelDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabelDelete.AutoSize = true;
            this.linkLabelDelete.Location = new System.Drawing.Point(503, 3);
            this.linkLabelDelete.Name = "linkLabelDelete";
            this.linkLabelDelete.Size = new System.Drawing.Size(38, 13);
            this.linkLabelDelete.TabIndex = 3;
            this.linkLabelDelete.TabStop = true;
            this.linkLabelDelete.Text = "Delete";
            this.linkLabelDelete.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelDelete_LinkClicked);
            // 
            // solvaTraContactPicker
            // 
            this.solvaTraContactPicker.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.solvaTraContactPicker.EmailAddress = "";
            this.solvaTraContactPicker.Location = new System.Drawing.Point(36, 1);
            this.solvaTraContactPicker.Name = "solvaTraContactPicker";
            this.solvaTraContactPicker.ReadOnly = false;
            this.solvaTraContactPicker.Size = new System.Drawing.Size(286, 22);
            this.solvaTraContactPicker.TabIndex = 0;
            // 
            // CollaboratorItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.solvaTraContactPicker);
            this.Controls.Add(this.linkLabelDelete);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.radioButtonReadOnly);
            this.Controls.Add(this.radioButtonFullAccess);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "CollaboratorItem";
            this.Size = new System.Drawing.Size(561, 23);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton radioButtonFullAccess;
        private System.Windows.Forms.RadioButton radioButtonReadOnly;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkLabelDelete;
        private SolvaTraContactPicker solvaTraContactPicker;
    }
}
