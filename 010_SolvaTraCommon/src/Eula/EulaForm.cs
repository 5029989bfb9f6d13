using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Resources;

namespace SolvaTra.Common.Eula
{
    /// <summary>
    /// Shows the end user license agreement and reports whether the user accepted it. In
    /// activation mode the accept button reads "Activate" (a licence is activated on acceptance).
    /// </summary>
    public class EulaForm : Form
    {
        public EulaForm(bool activation, bool topMost)
        {
            var texts = GalriTo.Instance;
            Text = texts.GetStringResource("IxriViaModule_IsEulaAccepted_AcceptEULA");
            TopMost = topMost;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(520, 400);
            var eula = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(8, 8), Size = new Size(504, 346),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, Text = texts.GetStringResource("EulaForm_EulaText") };
            var accept = new Button { DialogResult = DialogResult.OK, Location = new Point(356, 364), Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Text = texts.GetStringResource(activation ? "EulaForm_ActivateText_Activate" : "Addin_Accept") };
            var decline = new Button { DialogResult = DialogResult.Cancel, Location = new Point(437, 364), Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Text = texts.GetStringResource("Addin_Cancel") };
            Controls.AddRange(new Control[] { eula, accept, decline });
            AcceptButton = accept;
            CancelButton = decline;
        }

        /// <summary>
        /// Shows the agreement modally; <paramref name="agree"/> is true only when the user accepted
        /// it. An acceptance is kept in the AgreeToEula setting, so the agreement is not asked again.
        /// </summary>
        public DialogResult ShowDialog(out bool agree)
        {
            DialogResult result = ShowDialog();
            agree = result == DialogResult.OK;
            if (agree)
            {
                Config.ConfigManager.SetSetting(Config.ConfigManager.SettingName.AgreeToEula, true.ToString().ToLower());
            }
            return result;
        }
    }
}
