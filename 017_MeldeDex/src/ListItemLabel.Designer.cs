using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace MeldeDex
{
    public class ListItemLabel : UserControl
    {
        private readonly SolvaTra.Common.Interfaces.ISolvaTraObject obj;

        private int _bottomBorderSize;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox FileIconBox;
        private System.Windows.Forms.Label lblObjectMessage;
        private System.Windows.Forms.ImageList ObjectImages;

        public int TobBottomBorderSize {
            get { return _bottomBorderSize; }
            set
            {
                _bottomBorderSize = value;
                UpdateUiLayout();
            }
        }

        public string LabelText {
            get { return lblObjectMessage.Text; }
            set { lblObjectMessage.Text = value; }
        }

        public Font LabelFont {
            get { return lblObjectMessage.Font; }
            set
            {
                lblObjectMessage.Font = value;
                UpdateUiLayout();
            }
        }

        public Color LabelColor {
            get { return lblObjectMessage.ForeColor; }
            set { lblObjectMessage.ForeColor = value; }
        }

        public System.Drawing.Size PictureSize {
            get { return FileIconBox.Size; }
            set
            {
                FileIconBox.Size = value;
                UpdateUiLayout();
            }
        }

        public ListItemLabel(SolvaTra.Common.Interfaces.ISolvaTraObject obj,SolvaTra.Common.Interfaces.ISolvaTraServiceProvider serviceProvider)
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            InitializeComponent(); this.obj = obj;
            LabelFont = new Font("Tahoma", 9F); LabelColor = Color.RoyalBlue;

            this._bottomBorderSize = 2;

            if (this.obj is SolvaTra.Common.Objects.SolvaTraFileMetadata)
            {
                lblObjectMessage.Text = ((SolvaTra.Common.Objects.SolvaTraFileMetadata)this.obj).Name;
                UpdateUiLayout();
            }
            if (this.obj is SolvaTra.Common.Interfaces.ISolvaTraServiceProvider)
            {
                lblObjectMessage.Text = ((SolvaTra.Common.Interfaces.ISolvaTraServiceProvider)this.obj).AccountName;
                this.PictureSize = new System.Drawing.Size(32, 32);
            }
            if (this.obj is SolvaTra.Common.Objects.SolvaTraCollaborator)
            {
                lblObjectMessage.Text = ((SolvaTra.Common.Objects.SolvaTraCollaborator)this.obj).Contact.Emails[0].Address;
                this.PictureSize = new System.Drawing.Size(32, 32);

            }

            SolvaTra.Common.Interfaces.ISolvaTraIconsManager iconsManager = serviceProvider.IconsManager;
            Image imgItem = iconsManager.GetImage(obj);

            FileIconBox.Image = imgItem;

        }

        private void UpdateUiLayout()
        {
            this.Height = Math.Max(lblObjectMessage.Height, FileIconBox.Height) + _bottomBorderSize * 2;
            this.Width = FileIconBox.Width + lblObjectMessage.Width + _bottomBorderSize * 3;

            FileIconBox.Top = this.Height / 2 - FileIconBox.Height / 2;
            FileIconBox.Left = _bottomBorderSize;

            lblObjectMessage.Top = this.Height / 2 - lblObjectMessage.Height / 2;
            lblObjectMessage.Left = FileIconBox.Left + FileIconBox.Width + _bottomBorderSize;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListItemLabel));
            this.FileIconBox = new System.Windows.Forms.PictureBox();
            this.lblObjectMessage = new System.Windows.Forms.Label();
            this.ObjectImages = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.FileIconBox)).BeginInit();
            this.SuspendLayout();
            // 
            // FileIconBox
            // 
            this.FileIconBox.Location = new System.Drawing.Point(1, 1);
            this.FileIconBox.Name = "FileIconBox";
            this.FileIconBox.Size = new System.Drawing.Size(18, 18);
            this.FileIconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.FileIconBox.TabIndex = 0;
            this.FileIconBox.TabStop = false;
            // 
            // lblObjectMessage
            // 
            this.lblObjectMessage.AutoSize = true;
            this.lblObjectMessage.Location = new System.Drawing.Point(23, 4);
            this.lblObjectMessage.Name = "lblObjectMessage";
            this.lblObjectMessage.Size = new System.Drawing.Size(56, 13);
            this.lblObjectMessage.TabIndex = 1;
            this.lblObjectMessage.Text = "[Message]";
            // 
            // ObjectImages
            // 
            this.ObjectImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ObjectImages.ImageStream")));
            this.ObjectImages.TransparentColor = System.Drawing.Color.Transparent;
            this.ObjectImages.Images.SetKeyName(0, "folder.png");
            this.ObjectImages.Images.SetKeyName(1, "file.png");
            this.ObjectImages.Images.SetKeyName(2, "LPlugin.png");
            // 
            // ListItemLabel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.lblObjectMessage);
            this.Controls.Add(this.FileIconBox);
            this.DoubleBuffered = true;
            this.Name = "ListItemLabel";
            this.Size = new System.Drawing.Size(416, 20);
            ((System.ComponentModel.ISupportInitialize)(this.FileIconBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
