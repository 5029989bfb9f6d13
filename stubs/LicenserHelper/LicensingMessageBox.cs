// Stands in for the third-party licence dialogs of the OGURA library (LicensingMessageBox and
// the Constant texts) that 010 Licensing/LicensingManager shows when a licence is missing or has
// run out. The stand-in can only tell the user; it offers no way to enter or obtain a key.
using System.Drawing;
using System.Windows.Forms;

namespace OGURA
{
    public static class Constant
    {
        public const string EVALUATIONLIMITATIONTITLE = "Evaluation";
        public const string EVALUATIONLIMITATION = "The evaluation licence is granted only when the license agreement is accepted.";
    }

    public class LicensingMessageBox : Form
    {
        public enum ShowMode
        {
            AddLicenseOnly
        }

        public LicensingMessageBox(string account, ShowMode mode, string featureInfo)
        {
            Text = "Licence";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(360, 110);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(275, 75) };
            Controls.Add(new Label
            {
                Location = new Point(12, 12),
                Size = new Size(336, 56),
                Text = string.Format("The licence of {0} for \"{1}\" has expired. A licence must be added to use this feature.", account, featureInfo)
            });
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
