/*
 * Pops up a rounded multiline editor whose Apply button hands the text to ApplyText subscribers
 * and then asks the popup host to close it, while Cancel only asks it to close. A host gets the
 * control through ControlToPopup and subscribes to OnClosePopup, and both buttons raise that same
 * close callback. The constructor builds the layout, then replaces the designer captions with
 * localized Yes and No texts, then clips the control to a rounded outline computed from its size
 * at that moment.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SolvaTra.Resources;

namespace SolvaTra.Common.Controls
{
    public class EditMultilineTextBox : UserControl, PopupControl.PopupHandler.IPopupControl
    {
        public event Action<string> ApplyText = null;
        private Action m_onClosePopup = null;

        private IContainer components = null;
        private TextBox m_editTextBox;
        private Button m_applyControlButton;
        private Button m_cancelControlButton;

        /// <summary>
        /// Handlers are stored in a private delegate so the button handlers can invoke it directly;
        /// several subscribers accumulate and all run on each close request.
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

        public EditMultilineTextBox()
        {
            InitializeComponent();

            SetLocalization();

            // Reads the Width and Height set by InitializeComponent, so it must run after it; with
            // the 284x187 size the corner arcs sit in 20x20 squares at 0,0, 264,0, 264,167 and
            // 0,167, giving corners of radius 10. The region is built once here and does not
            // follow later resizes.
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
            m_applyControlButton.Text = GalriTo.Instance.GetStringResource(ResourcesConstants.Yes);
            m_cancelControlButton.Text = GalriTo.Instance.GetStringResource(ResourcesConstants.No);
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
            // Subscribers receive the text before the close callback runs, so applying always
            // precedes closing.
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
            m_editTextBox.Location = new Point(12, 12);
            m_editTextBox.MaxLength = 2230;
            m_editTextBox.Multiline = true;
            m_editTextBox.Name = "m_editTextBox";
            m_editTextBox.ScrollBars = ScrollBars.Vertical;
            m_editTextBox.Size = new Size(260, 129);
            m_editTextBox.TabIndex = 1;
            // 
            // m_applyControlButton
            // 
            m_applyControlButton.Location = new Point(136, 151);
            m_applyControlButton.Name = "m_applyControlButton";
            m_applyControlButton.Size = new Size(65, 24);
            m_applyControlButton.TabIndex = 2;
            m_applyControlButton.Text = "Apply";
            m_applyControlButton.UseVisualStyleBackColor = true;
            m_applyControlButton.Click += new EventHandler(MApplyControl_Click);
            // 
            // m_cancelControlButton
            // 
            m_cancelControlButton.Location = new Point(207, 151);
            m_cancelControlButton.Name = "m_cancelControlButton";
            m_cancelControlButton.Size = new Size(65, 24);
            m_cancelControlButton.TabIndex = 3;
            m_cancelControlButton.Text = "Cancel";
            m_cancelControlButton.UseVisualStyleBackColor = true;
            m_cancelControlButton.Click += new EventHandler(mCancelControl_Click);
            // 
            // EditMultilineTextBox
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.Transparent;
            Controls.Add(m_cancelControlButton);
            Controls.Add(m_applyControlButton);
            Controls.Add(m_editTextBox);
            Name = "EditMultilineTextBox";
            Size = new Size(284, 187);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
