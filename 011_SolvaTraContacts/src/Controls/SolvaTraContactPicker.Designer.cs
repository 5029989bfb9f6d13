namespace SolvaTra.Contacts.Controls
{
    using System.ComponentModel;
    using System.Windows.Forms;

    using ResourceStrings;

    public partial class SolvaTraContactPicker : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        #region Component Designer generated code
        
        
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// 
        private void InitializeComponent()
        {
            // Suspend the layout of the control
            this.SuspendLayout();

            // Create the Text Box
            this.contactTextBox = new global::System.Windows.Forms.TextBox();

            // Set the properties of the contact pick list control
            this.contactTextBox.AcceptsReturn = true;
            this.contactTextBox.AutoCompleteMode = global::System.Windows.Forms.AutoCompleteMode.Suggest;
            this.contactTextBox.AutoCompleteSource = global::System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.contactTextBox.CausesValidation = false;
            this.contactTextBox.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.contactTextBox.Location = new global::System.Drawing.Point(0, 0);
            this.contactTextBox.Margin = new global::System.Windows.Forms.Padding(0);
            this.contactTextBox.MaxLength = 50;
            this.contactTextBox.Name = d.nWiFWyZDv(2008);
            this.contactTextBox.Size = new global::System.Drawing.Size(344, 20);
            this.contactTextBox.TabIndex = 1;
            this.contactTextBox.TextChanged += this.contactTextBoxTextChanged;
            
            // Set the properties of the contact picker control
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.contactTextBox);
            this.DoubleBuffered = true;
            this.Name = d.nWiFWyZDv(2040);
            this.Size = new global::System.Drawing.Size(344, 22);

            // Resume the layout of the contact pick list control
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// The Required Designer variable  
        /// 
        private TextBox contactTextBox;
    }
}
