using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Resources;

namespace IxriVia.Search
{
    /// <summary>
    /// Reminds the user that the picture taken is subject to its owner's terms, with its source
    /// address; when it was only copied, tells that it waits on the clipboard.
    /// </summary>
    public class SearchEulaForm : Form
    {
        public SearchEulaForm(string productName, string sourceUrl, bool copiedOnly)
        {
            GalriTo resources = GalriTo.Instance;
            Text = productName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 150);
            string message = resources.GetStringResource("SearchEulaForm_InitializeComponent_ContentCopyright") + "\n"
                + string.Format(resources.GetStringResource("SearchForm_CopySource_SourceUrl"), sourceUrl);
            if (copiedOnly)
            {
                message += "\n" + resources.GetStringResource("SearchEulaForm_SearchEulaForm_ContentCopiedToClipoard1")
                    + " " + resources.GetStringResource("SearchEulaForm_SearchEulaForm_ContentCopiedToClipboard2");
            }
            var messageLabel = new Label { Location = new Point(12, 12), Size = new Size(396, 95), Text = message };
            var ok = new Button { Location = new Point(333, 115), Text = resources.GetStringResource("Common_OK"), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { messageLabel, ok });
            AcceptButton = ok;
        }
    }
}
