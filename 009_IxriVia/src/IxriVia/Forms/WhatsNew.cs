using System.Drawing;
using System.Windows.Forms;

namespace IxriVia.Forms
{
    /// <summary>
    /// Tells the user what the installed version brings; the user may ask not to see it again.
    /// </summary>
    public class WhatsNew : Form
    {
        private readonly CheckBox showAgain;

        public WhatsNew(string productName)
        {
            Text = "What's new in " + productName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 160);
            var message = new Label { Location = new Point(12, 12), Size = new Size(396, 70), Text = productName + " " + typeof(WhatsNew).Assembly.GetName().Version + " is installed." };
            showAgain = new CheckBox { Location = new Point(12, 95), AutoSize = true, Checked = true, Text = "Show this again after the next update" };
            var ok = new Button { Location = new Point(333, 125), Text = "OK", DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { message, showAgain, ok });
            AcceptButton = ok;
        }

        /// <summary>Shows the form; true while the user wants to see it again.</summary>
        public bool ShowWhatsNew()
        {
            ShowDialog();
            return showAgain.Checked;
        }
    }
}
