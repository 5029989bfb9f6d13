/*
 * Builds the licence dialogs shown by VelnoDorHelper.CheckLicense. Each dialog is a LicenseDialog:
 * a fixed-size form holding the message, a 'don't show again' check box that is hidden by default,
 * and a row of buttons. Each button runs an action the caller passes in. The no-licence box offers
 * four actions. The trial and licence expiry boxes share ExpiredDialog and hand the check box
 * state back through an out parameter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Solvatra.Providers.ServiceProviders.VelnoDor.UIManager.LicenseMessageBox
{
    /// <summary>
    /// The licence dialogs of VelnoDorHelper.CheckLicense: a text and one button per action; a
    /// button runs its action and closes the dialog.
    /// </summary>
    internal class LicenseDialog : Form
    {
        /// <summary>
        /// The right-to-left flow puts the first added button at the right edge, so the no-licence
        /// dialog reads, from left to right: Purchase, Start trial, Home page, Cancel.
        /// </summary>
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        /// <summary>
        /// Stays hidden unless ExpiredDialog asks for it, so its unchecked default is what callers
        /// see otherwise.
        /// </summary>
        internal readonly CheckBox DontShow = new CheckBox { Text = "Don't show this message again", Dock = DockStyle.Bottom, Visible = false };

        internal LicenseDialog(string text)
        {
            Text = "VelnoDor";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(420, 140);
            // The fill label is added first and the two bottom-docked controls after it. WinForms
            // docks the last added control first, so the buttons take the bottom edge, the check
            // box sits above them and the label fills the rest.
            Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(10) });
            Controls.Add(DontShow);
            Controls.Add(buttons);
        }

        internal void AddButton(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            // The dialog closes before the action runs. Closing the window with the title bar's X
            // clicks no button, so none of the actions runs.
            button.Click += (s, e) => { Close(); action(); };
            buttons.Controls.Add(button);
        }
    }

    internal static class NoLicenseMessageBox
    {
        public static void ShowDialog(Action purchase, Action activateTrial, Action home, Action cancel)
        {
            using (var dialog = new LicenseDialog("You have no licence for VelnoDor. Purchase a licence or start a trial."))
            {
                dialog.AddButton("Cancel", cancel);
                dialog.AddButton("Home page", home);
                dialog.AddButton("Start trial", activateTrial);
                dialog.AddButton("Purchase", purchase);
                dialog.ShowDialog();
            }
        }
    }

    internal static class TrialExpiredMessageBox
    {
        public static void ShowDialog(Action purchase, Action home, Action close, bool showDontShowBox, out bool dontShowAgain)
        {
            dontShowAgain = ExpiredDialog("Your VelnoDor trial has expired.", purchase, home, close, showDontShowBox);
        }

        internal static bool ExpiredDialog(string text, Action purchase, Action home, Action close, bool showDontShowBox)
        {
            using (var dialog = new LicenseDialog(text))
            {
                // The check box is read after ShowDialog returns but before the using block
                // disposes the dialog. When the box is not shown, nobody can tick it and the
                // result is false.
                dialog.DontShow.Visible = showDontShowBox;
                dialog.AddButton("Close", close);
                dialog.AddButton("Home page", home);
                dialog.AddButton("Purchase", purchase);
                dialog.ShowDialog();
                return dialog.DontShow.Checked;
            }
        }
    }

    internal static class LicenseExpiredMessageBox
    {
        public static void ShowDialog(Action purchase, Action home, Action close, bool showDontShowBox, out bool dontShowAgain)
        {
            // Uses the same dialog as the trial expiry, with the licence text instead.
            dontShowAgain = TrialExpiredMessageBox.ExpiredDialog("Your VelnoDor licence has expired.", purchase, home, close, showDontShowBox);
        }
    }
}
