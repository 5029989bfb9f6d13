// Stands in for DevExpress.Utils (DevExpress WinForms, not obtainable here): the appearance
// settings (colours, font) that DevExpress controls draw with, and the tool-tip location enum.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum ToolTipLocation
    {
        Default
    }

    /// <summary>Which appearance values the owner control takes over.</summary>
    public class AppearanceOptions
    {
        private readonly AppearanceObject _owner;
        private bool _useFont, _useBackColor;

        internal AppearanceOptions(AppearanceObject owner) { _owner = owner; }

        public bool UseFont { get { return _useFont; } set { _useFont = value; _owner.Apply(); } }

        public bool UseBackColor { get { return _useBackColor; } set { _useBackColor = value; _owner.Apply(); } }
    }

    /// <summary>Colours and font of a control; a value is applied once its Options.UseX flag is set.</summary>
    public class AppearanceObject
    {
        private readonly Control _control;
        private Font _font;
        private Color _backColor = Color.Empty, _backColor2 = Color.Empty;
        private LinearGradientMode _gradientMode;

        public AppearanceObject(Control control)
        {
            _control = control;
            Options = new AppearanceOptions(this);
        }

        public AppearanceOptions Options { get; private set; }

        public Font Font { get { return _font ?? _control.Font; } set { _font = value; Apply(); } }

        public Color BackColor { get { return _backColor; } set { _backColor = value; Apply(); } }

        public Color BackColor2 { get { return _backColor2; } set { _backColor2 = value; Apply(); } }

        public LinearGradientMode GradientMode { get { return _gradientMode; } set { _gradientMode = value; Apply(); } }

        internal void Apply()
        {
            if (Options == null) return;
            if (Options.UseFont && _font != null) _control.Font = _font;
            if (Options.UseBackColor && !_backColor.IsEmpty) _control.BackColor = _backColor;
            _control.Invalidate();
        }

        /// <summary>Fills the bounds with BackColor, or a BackColor to BackColor2 gradient when both are used; false when nothing is set.</summary>
        public bool DrawBackground(Graphics g, Rectangle bounds)
        {
            if (!Options.UseBackColor || _backColor.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0) return false;
            using (Brush brush = _backColor2.IsEmpty ? (Brush)new SolidBrush(_backColor) : new LinearGradientBrush(bounds, _backColor, _backColor2, _gradientMode))
                g.FillRectangle(brush, bounds);
            return true;
        }
    }
}
