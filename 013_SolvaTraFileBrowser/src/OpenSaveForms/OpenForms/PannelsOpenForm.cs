using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Interfaces.OpenForm;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Offline;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Controls;
using SolvaTra.Resources;

namespace SolvaTra.FileBrowser.OpenSaveForms.OpenForms
{
    /// <summary>
    /// The open dialog: the accounts' folders and files in the file browser. Open (or a double
    /// click) hands the chosen file to OnOpenPressed; the file it returns closes the dialog.
    /// </summary>
    public class PannelsOpenForm : Form, IOpenForm
    {
        private readonly SolvaTraFileBrowser browser = new SolvaTraFileBrowser { Dock = DockStyle.Fill };
        private readonly Button openButton = new Button { Text = GalriTo.Instance.GetStringResource("Addin_Open"), Enabled = false };
        private SolvaTraFileMetadata selectedFile;

        public PannelsOpenForm()
        {
            var cancelButton = new Button { Text = GalriTo.Instance.GetStringResource("Addin_Cancel"), DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancelButton, openButton });
            Controls.Add(browser);
            Controls.Add(buttons);
            CancelButton = cancelButton;
            Size = new Size(720, 460);
            StartPosition = FormStartPosition.CenterScreen;
            browser.OnNodeSelected += node => SelectFile(null);
            browser.OnFileSelected += (file, account) => SelectFile(file);
            browser.OnFileDoubleClick += (file, account) => { SelectFile(file); PerformOpen(); };
            browser.OnFileDeleted += file => { if (file == selectedFile) SelectFile(null); };
            openButton.Click += (sender, e) => PerformOpen();
            SetTitleByServerStatus();
        }

        public event OpenPressedEventHandler OnOpenPressed;

        public Form OpenForm { get { return this; } }

        public SolvaTraFile FileOpened { get; private set; }

        /// <summary>The browser shows the accounts of the registered providers, their files of these types.</summary>
        public void Initialize(ISolvaTraServiceProvider[] serviceProviders, OfficeFileType[] supportedFileTypes)
        {
            // Loaded once shown: the browser drops what arrives while it is not visible.
            Shown += (sender, e) => browser.Init(new Accounts(), supportedFileTypes.ToList(), false);
        }

        private void SetTitleByServerStatus()
        {
            ServerStatuses status = SolvaTraCachingManager.Instance.CurrentStatus;
            Text = GalriTo.Instance.GetStringResource(status == ServerStatuses.Offline || status == ServerStatuses.Manual
                ? "PannelsOpenForm_SetTitleByServerStatus_OpenDocumentOfflineMode" : "PannelsOpenForm_SetTitleByServerStatus_OpenDocument");
        }

        private void SelectFile(SolvaTraFileMetadata file)
        {
            selectedFile = file;
            openButton.Enabled = file != null;
        }

        /// <summary>A file open here already is not opened twice; else the handler opens it.</summary>
        private void PerformOpen()
        {
            if (selectedFile == null)
                return;
            if (DocumentState.GetByMetadata(selectedFile) != null)
            {
                MessageBoxHandler.ShowWarn(GalriTo.Instance.GetStringResource("PannelsOpenForm_PerformOpen_AlreadyOpened"));
                return;
            }
            FileOpened = OnOpenPressed == null ? null : OnOpenPressed(selectedFile);
            if (FileOpened != null)
                DialogResult = DialogResult.OK;
        }
    }
}
