/*
 * Small WinForms pieces for VelnoDor accounts: a placeholder comments pane for free users, a modal
 * notice that a feature needs premium, a logo-and-name panel, and a pop-up window with a contact's
 * details. Each one builds its controls in code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.UI.Comments;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager
{
    /// <summary>The comments pane of a free user: comments come with a premium account.</summary>
    public class VelnoDorFreeCommentsControl : AbstractCommentsControl
    {
        public VelnoDorFreeCommentsControl(VelnoDorServiceProvider provider)
        {
            Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Comments are available only for premium accounts." });
        }
    }

    /// <summary>Tells a free user that a feature needs a premium account.</summary>
    public class VelnoDorOnlyPremiumNotificationForm : Form
    {
        public VelnoDorOnlyPremiumNotificationForm(string message, VelnoDorServiceProvider provider)
        {
            Text = provider.DisplayName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(360, 90);
            // Setting DialogResult to OK makes this button close the form when the form is shown
            // modally.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 275, Top = 58 };
            Controls.Add(new Label { Text = message, Left = 10, Top = 10, Size = new Size(340, 40) });
            Controls.Add(ok);
            // The single button answers both Enter and Esc.
            AcceptButton = CancelButton = ok;
        }
    }

    /// <summary>The provider and account a file comes from.</summary>
    public class VelnoDorAboutControl : UserControl
    {
        public VelnoDorAboutControl(ISolvaTraServiceProvider provider)
        {
            // One label shows both parts: the medium logo at the top and the account's display
            // name at the bottom.
            Controls.Add(new Label { Dock = DockStyle.Fill, Image = provider.IconsManager.GetImageLogo(LogoType.Medium), ImageAlign = ContentAlignment.TopCenter, TextAlign = ContentAlignment.BottomCenter, Text = provider.DisplayName });
        }
    }

    /// <summary>A contact's details in a small window beside the clicked author.</summary>
    public static class VelnoDorUserInfoPanel
    {
        public static Form ShowInPopUp(Control parent, ISolvaTraServiceProvider provider, SolvaTraContact contact, int x, int y)
        {
            var vc = contact as VelnoDorContact;
            // The lines are the name, then each e-mail address, then, for VelnoDor contacts only,
            // job title, company and phone. Trim only removes blank lines at the two ends, so
            // empty fields in the middle still leave empty lines.
            string text = contact.Name + Environment.NewLine + string.Join(Environment.NewLine, contact.Emails.ConvertAll(e => e.Address).ToArray())
                + (vc == null ? "" : Environment.NewLine + vc.JobTitle + Environment.NewLine + vc.Company + Environment.NewLine + vc.Phone);
            // x and y are in the parent's coordinates and are converted to screen coordinates. The
            // window grows and shrinks to fit its label.
            var form = new Form { FormBorderStyle = FormBorderStyle.FixedToolWindow, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Text = provider.DisplayName, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = parent.PointToScreen(new Point(x, y)) };
            form.Controls.Add(new Label { Text = text.Trim(), AutoSize = true, Padding = new Padding(6) });
            // Clicking anywhere else deactivates the pop-up, which closes it.
            form.Deactivate += (s, e) => form.Close();
            // The pop-up is owned by the parent's form, so it stays above that form. The caller
            // gets the form back and can close it.
            form.Show(parent.FindForm());
            return form;
        }
    }
}
