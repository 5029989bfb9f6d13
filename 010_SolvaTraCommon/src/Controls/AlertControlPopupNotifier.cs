using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Controls
{
    /// <summary>
    /// Shows a message in a small top-most window at the bottom right of the screen, with the
    /// provider's logo and caption, that closes by itself.
    /// </summary>
    public class AlertControlPopupNotifier : IPopupNotifier
    {
        public Image PopupLogo { get; set; }
        public string Caption { get; set; }
        public int MinimumWidth { get; set; }

        /// <summary>The window last shown (null before the first Show).</summary>
        public Form Popup { get; private set; }

        public void Show(string message, int durationInMilliseconds)
        {
            var form = new Form { FormBorderStyle = FormBorderStyle.FixedToolWindow, ShowInTaskbar = false, TopMost = true, Text = Caption, StartPosition = FormStartPosition.Manual, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(MinimumWidth, 0) };
            var label = new Label { Text = message, AutoSize = true, MaximumSize = new Size(System.Math.Max(MinimumWidth, 200), 0), Padding = new Padding(PopupLogo == null ? 4 : PopupLogo.Width + 8, 4, 4, 4), Image = PopupLogo, ImageAlign = ContentAlignment.TopLeft };
            form.Controls.Add(label);
            var timer = new Timer { Interval = durationInMilliseconds };
            timer.Tick += (s, e) => { timer.Dispose(); form.Close(); };
            form.Shown += (s, e) =>
            {
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                form.Location = new Point(area.Right - form.Width, area.Bottom - form.Height);
                timer.Start();
            };
            Popup = form;
            form.Show();
        }
    }
}
