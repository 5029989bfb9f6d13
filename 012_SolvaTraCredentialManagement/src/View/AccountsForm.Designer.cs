using System.Windows.Forms;
using CommonUI;

namespace SolvaTra.CredentialManagement.View
{
  internal sealed partial class AccountsForm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this._addAccountsCbx = new SplitButton();
      this._closeBtn = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // _addAccountsCbx
      // 
      this._addAccountsCbx.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this._addAccountsCbx.Location = new System.Drawing.Point(12, 220);
      this._addAccountsCbx.Name = "_addAccountsCbx";
      this._addAccountsCbx.Size = HiDpiUtils.ScaleValue(new System.Drawing.Size(117, 23));
      this._addAccountsCbx.TabIndex = 1;
      this._addAccountsCbx.Text = "Add Account    ";
      this._addAccountsCbx.UseCompatibleTextRendering = true;
      this._addAccountsCbx.UseVisualStyleBackColor = true;
      // 
      // _closeBtn
      // 
      this._closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._closeBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._closeBtn.Location = new System.Drawing.Point(547, 220);
      this._closeBtn.Name = "_closeBtn";
      this._closeBtn.Size = HiDpiUtils.ScaleValue(new System.Drawing.Size(75, 23));
      this._closeBtn.TabIndex = 2;
      this._closeBtn.Text = "Close";
      this._closeBtn.UseVisualStyleBackColor = true;
      this._closeBtn.Click += new System.EventHandler(this.OnCloseClick);
      // 
      // AccountsForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._closeBtn;
      this.ClientSize = new System.Drawing.Size(634, 255);
      this.Controls.Add(this._closeBtn);
      this.Controls.Add(this._addAccountsCbx);
      this.Font = new System.Drawing.Font("Arial", 8.25F);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(420, 210);
      this.Name = "AccountsForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Manage Accounts";
      this.ResumeLayout(false);
    }

    #endregion

    private SplitButton _addAccountsCbx;
    private Button _closeBtn;
  }
}
