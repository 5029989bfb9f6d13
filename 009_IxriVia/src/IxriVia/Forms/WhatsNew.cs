using System.Drawing;
using System.Windows.Forms;

namespace IxriVia.Forms
{
    /// <summary>
    /// Tells the user what the installed version brings; the user may ask not to see it again
    /// for this version.
    /// </summary>
    public class WhatsNew : Form
    {
        private readonly CheckBox dontShowAgain;

        public WhatsNew(string productName)
        {
            Text = "What's new in " + productName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 160);
            var message = new Label { Location = new Point(12, 12), Size = new Size(396, 70), Text = productName + " " + typeof(WhatsNew).Assembly.GetName().Version + " is installed." };
            dontShowAgain = new CheckBox { Location = new Point(12, 95), AutoSize = true, Text = SolvaTra.Resources.GalriTo.Instance.GetStringResource("PopUpHideHelpForm_LocalizeForm_DontShowAgain") };
            var ok = new Button { Location = new Point(333, 125), Text = SolvaTra.Resources.GalriTo.Instance.GetStringResource("Common_OK"), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { message, dontShowAgain, ok });
            AcceptButton = ok;
        }

        /// <summary>
        /// Shows the form; true when the user ticked not to see it again, which is kept as
        /// WhatsNewDisplay "1" (the module then skips the form until the version changes).
        /// </summary>
        public bool ShowWhatsNew()
        {
            ShowDialog();
            if (dontShowAgain.Checked)
            {
                SolvaTra.Common.Config.ConfigManager.SetSetting(SolvaTra.Common.Config.ConfigManager.SettingName.WhatsNewDisplay, "1");
            }
            return dontShowAgain.Checked;
        }
    }
}
