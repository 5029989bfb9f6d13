using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Offline
{
    /// <summary>
    /// One row of the offline conflict form: a file edited offline whose server copy changed too.
    /// The user keeps his offline copy (uploads it over the server copy), takes the server copy
    /// (drops the offline edits), or saves his offline copy elsewhere and takes the server copy.
    /// </summary>
    public class MergeOfflineFileUserControl : UserControl
    {
        private readonly SolvaTraFileMetadata _serverFile;
        private readonly Label _nameLabel = new Label();
        private readonly Label _statusLabel = new Label();
        private readonly Button _keepMineButton = new Button();
        private readonly Button _keepServerButton = new Button();
        private readonly Button _saveCopyButton = new Button();

        /// <param name="serverFile">The server's metadata of the file; null when it could not be read.</param>
        /// <param name="offlineFile">The cached metadata of the offline-edited file.</param>
        public MergeOfflineFileUserControl(SolvaTraFileMetadata serverFile, SolvaTraFileMetadata offlineFile)
        {
            ArgChecker.AssertArgNotNull(offlineFile, "offlineFile");
            _serverFile = serverFile;
            OfflineFile = offlineFile;

            Size = new Size(460, 40);
            Font = new Font("Segoe UI", 8.25f);
            _nameLabel.SetBounds(6, 3, 200, 17);
            _nameLabel.AutoEllipsis = true;
            _nameLabel.Text = offlineFile.Name;
            _statusLabel.SetBounds(6, 20, 200, 17);
            _statusLabel.ForeColor = Color.DimGray;
            _statusLabel.AutoEllipsis = true;
            _statusLabel.Text = serverFile == null
                ? "The server copy could not be read"
                : string.Format("Changed on the server {0:g}", serverFile.UpdatedTime.ToLocalTime());
            SetButton(_keepMineButton, "Keep mine", 210, KeepMine);
            SetButton(_keepServerButton, "Keep server's", 292, KeepServer);
            SetButton(_saveCopyButton, "Save mine as...", 374, null);
            _saveCopyButton.Click += (sender, args) => SaveCopy();
            _keepServerButton.Enabled = _saveCopyButton.Enabled = serverFile != null;
            Controls.AddRange(new Control[] { _nameLabel, _statusLabel, _keepMineButton, _keepServerButton, _saveCopyButton });
        }

        /// <summary>
        /// The cached metadata of the offline-edited file this row stands for.
        /// </summary>
        public SolvaTraFileMetadata OfflineFile { get; private set; }

        private void SetButton(Button button, string text, int left, Action action)
        {
            button.Text = text;
            button.SetBounds(left, 8, 80, 24);
            button.UseVisualStyleBackColor = true;
            if (action != null)
            {
                button.Click += (sender, args) => Resolve(text, action);
            }
        }

        private void Resolve(string actionText, Action action)
        {
            Exception error = WaitFormHandler.RunWithWaitForm(actionText + " - " + OfflineFile.Name, action);
            if (error != null)
            {
                LoggerManager.Logger.Error("Resolving the offline conflict of {0} failed: {1}", OfflineFile, error);
                _statusLabel.Text = "Failed: " + error.Message;
                return;
            }

            _statusLabel.Text = "Done: " + actionText;
            _keepMineButton.Enabled = _keepServerButton.Enabled = _saveCopyButton.Enabled = false;
        }

        /// <summary>
        /// Uploads the offline copy over the server copy and keeps it as the new cached version.
        /// </summary>
        private void KeepMine()
        {
            ISolvaTraCachingManager cache = SolvaTraCachingManager.Instance;
            SolvaTraFile file = cache.GetFile(OfflineFile);
            SolvaTraFileMetadata updated = OfflineFile.Provider.UpdateFile(OfflineFile, file.LocalFilePath, true);
            cache.StoreFile(updated ?? OfflineFile, file.LocalFilePath, true);
            cache.FlagFile(updated ?? OfflineFile, false);
        }

        /// <summary>
        /// Drops the offline edits: the server copy is downloaded into the cache.
        /// </summary>
        private void KeepServer()
        {
            ISolvaTraCachingManager cache = SolvaTraCachingManager.Instance;
            cache.FlagFile(OfflineFile, false);
            _serverFile.Provider.GetFile(_serverFile);
        }

        /// <summary>
        /// Asks where to keep the offline copy, copies it there and takes the server copy.
        /// </summary>
        private void SaveCopy()
        {
            string target;
            using (var dialog = new SaveFileDialog { FileName = OfflineFile.Name, OverwritePrompt = true })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                target = dialog.FileName;
            }

            Resolve(_saveCopyButton.Text, () =>
            {
                File.Copy(SolvaTraCachingManager.Instance.GetFile(OfflineFile).LocalFilePath, target, true);
                KeepServer();
            });
        }
    }
}
