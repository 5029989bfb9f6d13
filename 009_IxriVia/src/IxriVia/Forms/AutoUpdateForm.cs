/*
 * Runs one download through the updater while the form is open. Handlers are attached and the
 * download is started in OnShown, and the handlers are detached in OnFormClosed. Progress,
 * completion and failure arrive as updater events and are marshalled onto the form's thread before
 * they touch any control. The update object is handed to Download as it was given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Solvatra.Setup.AutoUpdate;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;

namespace IxriVia.Forms
{
    /// <summary>
    /// Downloads a newer version of the add-in through the updater, showing its progress. Once the
    /// file is downloaded the user may install it (OK); a failed download closes the form (Abort)
    /// with <see cref="Error"/> set.
    /// </summary>
    public class AutoUpdateForm : Form
    {
        private readonly FenteRel updater;
        private readonly object update;
        private readonly string version;
        private readonly Label status;
        private readonly ProgressBar progress;
        private readonly Button install;

        public AutoUpdateForm(FenteRel updater, string version, object update)
        {
            this.updater = updater;
            this.version = version;
            this.update = update;
            var texts = GalriTo.Instance;
            Text = texts.GetStringResource("IxriViaModule_SetLocalizedCaptions_CheckForUpdates");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(380, 110);
            status = new Label { Location = new Point(12, 12), Size = new Size(356, 20), Text = string.Format(texts.GetStringResource("ServiceCore_SolvaTraUpdateAvailable_NewVersionAvailable"), version) };
            progress = new ProgressBar { Location = new Point(12, 40), Size = new Size(356, 18) };
            // Stays disabled until OnCompleted runs. Its DialogResult of OK closes the form and
            // tells the caller to install.
            install = new Button { Location = new Point(212, 74), Enabled = false, DialogResult = DialogResult.OK, Text = texts.GetStringResource("Addin_Update") };
            var cancel = new Button { Location = new Point(293, 74), DialogResult = DialogResult.Cancel, Text = texts.GetStringResource("Addin_Cancel") };
            Controls.AddRange(new Control[] { status, progress, install, cancel });
            // At first only Cancel is registered. AcceptButton is set when the download completes,
            // so pressing Enter cannot install early.
            CancelButton = cancel;
        }

        /// <summary>Why the download failed; null while it did not.</summary>
        public Exception Error { get; private set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The handlers are attached before Download is called, so events raised as soon as the
            // download starts still reach the form.
            updater.OnProgress += OnProgress;
            updater.OnDownloadCompleted += OnCompleted;
            updater.OnDownloadFail += OnFailed;
            updater.Download(update);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Once detached, events the updater raises later no longer reach this closed form.
            updater.OnProgress -= OnProgress;
            updater.OnDownloadCompleted -= OnCompleted;
            updater.OnDownloadFail -= OnFailed;
            base.OnFormClosed(e);
        }

        private void OnProgress(long done, long total)
        {
            // The updater reports from its download thread; the form is changed on its own.
            CommonUtilities.InvokeAction(this, () =>
            {
                // Shows the total size in megabytes with one decimal, for example 5242880 /
                // 1048576.0 = 5.0.
                status.Text = string.Format(GalriTo.Instance.GetStringResource("AutoUpdateForm_AutoUpdateForm_DownloadProgress"), version, (total / 1048576.0).ToString("0.0"));
                // The percentage is computed in long arithmetic before the cast: done = 3145728 of
                // total = 5242880 gives 60. A total of 0 or less leaves the bar at 0 instead of
                // dividing by zero.
                progress.Value = total > 0 ? (int)(done * 100 / total) : 0;
            });
        }

        private void OnCompleted()
        {
            CommonUtilities.InvokeAction(this, () =>
            {
                status.Text = string.Format(GalriTo.Instance.GetStringResource("AutoUpdateForm_InitializeComponent_VersionDownloaded"), version);
                progress.Value = 100;
                install.Enabled = true;
                AcceptButton = install;
            });
        }

        private void OnFailed(Exception error)
        {
            CommonUtilities.InvokeAction(this, () =>
            {
                Error = error;
                // On a form shown with ShowDialog, setting DialogResult closes it. Error is set
                // first, so the caller can read it once ShowDialog returns Abort.
                DialogResult = DialogResult.Abort;
            });
        }
    }
}
