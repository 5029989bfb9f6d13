using System.Windows.Forms;

namespace SolvaTra.Common.Controls.PopupControl
{
    /// <summary>
    /// A drop-down that shows one control (sized to it) and closes like a menu.
    /// </summary>
    public class Popup : ToolStripDropDown
    {
        public Popup(Control content)
        {
            Utilities.ArgChecker.AssertArgNotNull(content, "content");
            Content = content;
            AutoSize = false;
            DoubleBuffered = true;
            Padding = Padding.Empty;
            Margin = Padding.Empty;
            var host = new ToolStripControlHost(content) { AutoSize = false, Padding = Padding.Empty, Margin = Padding.Empty };
            Size = content.Size;
            Items.Add(host);
        }

        /// <summary>
        /// The control shown in the popup.
        /// </summary>
        public Control Content { get; private set; }
    }
}
