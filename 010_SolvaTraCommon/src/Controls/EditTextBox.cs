/*
 * Pops up a rounded one-row text editor: Apply passes the text to ApplyText subscribers and then
 * raises the close callback, while Cancel raises only the close callback. A popup host obtains the
 * control through ControlToPopup and listens on OnClosePopup. Pressing Enter while the text box
 * has focus is turned into an Apply click. The constructor localizes the button captions after the
 * designer layout and then clips the control to a rounded outline based on its initial size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SolvaTra.Resources;

namespace SolvaTra.Common.Controls
{
    public class EditTextBox : UserControl, PopupControl.PopupHandler.IPopupControl
    {
        public event Action<string> ApplyText = null;
        private Action m_onClosePopup = null;

        private IContainer components = null;
        private TextBox m_editTextBox;
        private Button m_applyControlButton;
        private Button m_cancelControlButton;

        /// <summary>
        /// Subscribers accumulate in m_onClosePopup, which both button handlers invoke directly, so
        /// every subscriber runs on apply and on cancel.
        /// </summary>
        public event Action OnClosePopup
        {
            add
            {
                m_onClosePopup += value;
            }

            remove
            {
                m_onClosePopup -= value;
            }
        }

        public EditTextBox()
        {
            InitializeComponent();

            SetLocalization();

            // Uses the 326x40 size from InitializeComponent: the arcs sit in 20x20 squares at 0,0,
            // 306,0, 306,20 and 0,20, so with a height of 40 the left and right straight edges
            // shrink to nothing and each side is two radius-10 arcs.
            using (var path = new GraphicsPath())
            {
                path.StartFigure();
                path.AddArc(new Rectangle(0, 0, 20, 20), 180, 90);//TopLeft
                path.AddLine(20, 0, Width - 20, 0);
                path.AddArc(new Rectangle(Width - 20, 0, 20, 20), -90, 90);//TopRight
                path.AddLine(Width, 20, Width, Height - 20);
                path.AddArc(new Rectangle(Width - 20, Height - 20, 20, 20), 0, 90);//BottomRight
                path.AddLine(Width - 20, Height, 20, Height);
                path.AddArc(new Rectangle(0, Height - 20, 20, 20), 90, 90);//BottomLeft
                path.CloseFigure();
                this.Region = new Region(path);

                SolidBrush shadowBrush = new SolidBrush(Color.Black);
                using (Pen shadowPen = new Pen(shadowBrush, 4))
                {
                    Graphics formGraphics = this.CreateGraphics();
                    formGraphics.DrawPath(shadowPen, path);
                }
            }
        }

        private void SetLocalization()
        {
            m_applyControlButton.Text = GalriTo.Instance.GetStringResource(ResourcesConstants.Edit_modify_metadata_ApplyButtonLabel);
            m_cancelControlButton.Text = GalriTo.Instance.GetStringResource(ResourcesConstants.Edit_modify_metadata_CancelButtonLabel);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Enter in the focused text box clicks Apply and returns true, so the key never
            // reaches the multiline box as a newline; other keys, or Enter while a button has
            // focus, take the normal path.
            if ((msg.Msg == 0x100) && (keyData == Keys.Return) && m_editTextBox.Focused)
            {
                m_applyControlButton.PerformClick();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        public string EditedText
        {
            get
            {
                return m_editTextBox.Text;
            }
            set
            {
                m_editTextBox.Text = value;
                // Selecting the preset text lets the first keystroke replace it.
                m_editTextBox.SelectAll();
            }
        }

        private void MApplyControl_Click(object sender, EventArgs e)
        {
            // Text goes to subscribers before the close callback, so applying always precedes
            // closing.
            if (ApplyText != null && EditedText != null)
            {
                ApplyText(EditedText);
            }

            if (m_onClosePopup != null)
            {                
                m_onClosePopup();
            }
        }

        private void mCancelControl_Click(object sender, EventArgs e)
        {
            if (m_onClosePopup != null)
            {
                m_onClosePopup();
            }
        }

        public UserControl ControlToPopup
        {
            get { return this; }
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
            m_editTextBox = new TextBox();
            m_applyControlButton = new Button();
            m_cancelControlButton = new Button();
            SuspendLayout();
            // 
            // m_editTextBox
            // 
            m_editTextBox.Location = new Point(8, 9);
            m_editTextBox.Multiline = true;
            m_editTextBox.Name = "m_editTextBox";
            m_editTextBox.Size = new Size(197, 22);
            m_editTextBox.TabIndex = 0;
            // 
            // m_applyControlButton
            // 
            m_applyControlButton.Location = new Point(211, 9);
            m_applyControlButton.Name = "m_applyControlButton";
            m_applyControlButton.Size = new Size(51, 22);
            m_applyControlButton.TabIndex = 1;
            m_applyControlButton.Text = "Apply";
            m_applyControlButton.UseVisualStyleBackColor = true;
            m_applyControlButton.Click += new EventHandler(MApplyControl_Click);
            // 
            // m_cancelControlButton
            // 
            m_cancelControlButton.Location = new Point(268, 9);
            m_cancelControlButton.Name = "m_cancelControlButton";
            m_cancelControlButton.Size = new Size(51, 22);
            m_cancelControlButton.TabIndex = 2;
            m_cancelControlButton.Text = "Cancel";
            m_cancelControlButton.UseVisualStyleBackColor = true;
            m_cancelControlButton.Click += new EventHandler(mCancelControl_Click);
            // 
            // EditTextBox
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Controls.Add(m_cancelControlButton);
            Controls.Add(m_applyControlButton);
            Controls.Add(m_editTextBox);
            Name = "EditTextBox";
            Size = new Size(326, 40);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
