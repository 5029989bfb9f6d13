/*
 * Builds the About dialog in code: a bold name label, a version line, a credit line and one close
 * button. All texts come from the GalriTo string resources, and the name label uses the form's own
 * font family at 12 points.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Resources;

namespace IxriVia.Forms
{
    /// <summary>
    /// The add-in's About box: the product's name, the version of the add-in and the icon credit.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm(string productName, Version version)
        {
            var texts = GalriTo.Instance;
            Text = productName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(340, 130);
            var name = new Label { Location = new Point(12, 12), AutoSize = true, Font = new Font(Font.FontFamily, 12f, FontStyle.Bold), Text = productName };
            var versionLabel = new Label { Location = new Point(12, 44), AutoSize = true, Text = string.Format(texts.GetStringResource("AboutForm_AboutForm_Version"), version) };
            var poweredBy = new Label { Location = new Point(12, 68), AutoSize = true, Text = texts.GetStringResource("AboutForm_InitializeComponent_PoweredBy") };
            var close = new Button { Location = new Point(253, 96), DialogResult = DialogResult.OK, Text = texts.GetStringResource("Addin_Close") };
            Controls.AddRange(new Control[] { name, versionLabel, poweredBy, close });
            // One button serves as both accept and cancel, so Enter and Esc both close the dialog
            // with DialogResult.OK.
            AcceptButton = CancelButton = close;
        }
    }
}
