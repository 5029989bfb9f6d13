using System.Windows.Forms;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Asks the user for one line of text (a folder or site name).
    /// </summary>
    public class InputForm : Form
    {
        private readonly TextBox textBox = new TextBox { Left = 10, Top = 30, Width = 300 };

        public InputForm(string title, string prompt)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(320, 95);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 154, Top = 62 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 235, Top = 62 };
            Controls.AddRange(new Control[] { new Label { Text = prompt, Left = 10, Top = 8, Width = 300 }, textBox, ok, cancel });
            // OK stays off until a name is typed.
            ok.Enabled = false;
            textBox.TextChanged += (s, e) => ok.Enabled = textBox.Text.Trim().Length > 0;
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Shows the form; the text typed, trimmed, comes back with OK.</summary>
        public DialogResult ShowDialog(out string text)
        {
            DialogResult result = ShowDialog();
            text = textBox.Text.Trim();
            return result;
        }
    }
}
