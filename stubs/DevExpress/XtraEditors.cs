// Stands in for DevExpress.XtraEditors (DevExpress WinForms editors, not obtainable here): plain
// WinForms subclasses with the members the product's forms and controls use.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// The Default member stands for DevExpress's skin-drawn border, which this stub shows as a
    /// plain FixedSingle WinForms border (see PanelControl).
    /// </summary>
    public enum BorderStyles
    {
        Default,
        NoBorder
    }
}

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode
    {
        None,
        Vertical
    }

    public enum ImageAlignToText
    {
        BottomLeft
    }

    public enum LineLocation
    {
        Center,
        Right
    }

    public enum LabelLineOrientation
    {
        Horizontal
    }

    public class XtraForm : Form
    {
        public XtraForm() { Appearance = new AppearanceObject(this); }

        public AppearanceObject Appearance { get; private set; }
    }

    public class XtraUserControl : UserControl
    {
        public XtraUserControl() { Appearance = new AppearanceObject(this); }

        public AppearanceObject Appearance { get; private set; }
    }

    /// <summary>A label; with AutoSizeMode Vertical it keeps its width and wraps, growing in height.</summary>
    public class LabelControl : Label
    {
        private LabelAutoSizeMode _autoSizeMode;

        public LabelControl() { Appearance = new AppearanceObject(this); }

        public AppearanceObject Appearance { get; private set; }

        public LabelAutoSizeMode AutoSizeMode
        {
            get { return _autoSizeMode; }
            set { _autoSizeMode = value; FitHeight(); }
        }

        public ImageAlignToText ImageAlignToText { get; set; }

        public LineLocation LineLocation { get; set; }

        public LabelLineOrientation LineOrientation { get; set; }

        protected override void OnTextChanged(System.EventArgs e) { base.OnTextChanged(e); FitHeight(); }

        protected override void OnFontChanged(System.EventArgs e) { base.OnFontChanged(e); FitHeight(); }

        protected override void OnSizeChanged(System.EventArgs e) { base.OnSizeChanged(e); FitHeight(); }

        private void FitHeight()
        {
            if (_autoSizeMode != LabelAutoSizeMode.Vertical || Width <= 0) return;
            AutoSize = false;
            int height = TextRenderer.MeasureText(Text, Font, new Size(Width - Padding.Horizontal, int.MaxValue), TextFormatFlags.WordBreak).Height + Padding.Vertical;
            if (height != Height) Height = height;
        }
    }

    public class SimpleButton : Button
    {
        private ToolTip _toolTip;
        private string _toolTipText;

        /// <summary>Whether the button takes the focus when clicked.</summary>
        public bool AllowFocus
        {
            get { return GetStyle(ControlStyles.Selectable); }
            set { SetStyle(ControlStyles.Selectable, value); }
        }

        public string ToolTip
        {
            get { return _toolTipText; }
            set
            {
                _toolTipText = value;
                if (_toolTip == null) _toolTip = new ToolTip();
                _toolTip.SetToolTip(this, value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _toolTip != null) _toolTip.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A push button that shows as pressed while Checked; the owner sets Checked.</summary>
    public class CheckButton : SimpleButton
    {
        private bool _checked;

        public bool Checked
        {
            // Clicking does not toggle Checked in this stub, unlike DevExpress's CheckButton,
            // which flips Checked on each click; here only code that sets Checked changes the
            // pressed look.
            get { return _checked; }
            set
            {
                _checked = value;
                FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard;
                BackColor = value ? SystemColors.ControlDark : SystemColors.Control;
            }
        }
    }

    /// <summary>Editor settings of a CheckEdit.</summary>
    public class CheckEditProperties : ISupportInitialize
    {
        private readonly CheckEdit _owner;

        internal CheckEditProperties(CheckEdit owner) { _owner = owner; }

        public string Caption { get { return _owner.Text; } set { _owner.Text = value; } }

        public bool AutoWidth { get { return _owner.AutoSize; } set { _owner.AutoSize = value; } }

        public void BeginInit() { _owner.SuspendLayout(); }

        public void EndInit() { _owner.ResumeLayout(); }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit() { Properties = new CheckEditProperties(this); }

        public CheckEditProperties Properties { get; private set; }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        private BorderStyles _borderStyle;

        public PanelControl()
        {
            Appearance = new AppearanceObject(this);
            LookAndFeel = new UserLookAndFeel();
            base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }

        public AppearanceObject Appearance { get; private set; }

        public UserLookAndFeel LookAndFeel { get; private set; }

        public new BorderStyles BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                _borderStyle = value;
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        public void BeginInit() { SuspendLayout(); }

        public void EndInit() { ResumeLayout(); }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (!Appearance.DrawBackground(e.Graphics, ClientRectangle)) base.OnPaintBackground(e);
        }
    }

    /// <summary>A captioned group box; AppearanceCaption sets the caption font.</summary>
    public class GroupControl : GroupBox
    {
        /// <summary>
        /// The caption font is set as the whole GroupBox's Font, so child controls without their
        /// own font inherit it, unlike DevExpress's GroupControl, where AppearanceCaption styles
        /// only the caption.
        /// </summary>
        public GroupControl() { AppearanceCaption = new AppearanceObject(this); AppearanceCaption.Options.UseFont = true; }

        public AppearanceObject AppearanceCaption { get; private set; }
    }

    /// <summary>A panel that scrolls its content.</summary>
    public class XtraScrollableControl : Panel
    {
        public XtraScrollableControl() { AutoScroll = true; }
    }
}
