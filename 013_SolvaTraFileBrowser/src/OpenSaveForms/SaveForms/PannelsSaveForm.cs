/*
 * Lets the user pick a folder in the file browser and a file name, then hands the name, the folder
 * and the current account's extra save data to OnSavePressed. A returned file sets DialogResult to
 * OK. Selecting a node sets currentNode. If its account differs from the one the current
 * SaveAdvancedControls belong to, that account's extra and advanced controls are swapped in; for
 * the same account the controls are only told of the folder change. ForEachControl passes file
 * selection and deletion on to those controls. Illegal characters are blocked as they are typed,
 * and the name is checked again at save together with the folder, the controls' validation and a
 * clash with a listed file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Controls.SaveAdvancedControls;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Interfaces.SaveForm;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.FileBrowser.Base;
using SolvaTra.FileBrowser.Controls;
using SolvaTra.Resources;

namespace SolvaTra.FileBrowser.OpenSaveForms.SaveForms
{
    /// <summary>
    /// The save dialog: the user picks an account's folder in the file browser and a file name;
    /// the account's save extras (IProviderUIManager.GetSaveAdvancedControls) sit beside the name
    /// and under "Advanced". Save hands name, folder and the extras' data to OnSavePressed; the
    /// file it returns closes the dialog.
    /// </summary>
    public class PannelsSaveForm : Form, ISaveForm
    {
        /// <summary>The characters the "file name is illegal" text names.</summary>
        private static readonly char[] IllegalCharacters = "<>:\"\\/?*|'".ToCharArray();

        private readonly SolvaTraFileBrowser browser = new SolvaTraFileBrowser { Dock = DockStyle.Fill };
        private readonly TextBox nameBox = new TextBox { Width = 260 };
        private readonly Button saveButton = new Button { Text = GalriTo.Instance.GetStringResource("Addin_Save"), Enabled = false };
        /// <summary>
        /// Stays disabled until the selected account supplies an advanced control.
        /// </summary>
        private readonly CheckBox advancedBox = new CheckBox { Text = GalriTo.Instance.GetStringResource("SaveFormBottomAdvancedControl_LocalizeForm_Advanced"), AutoSize = true, Enabled = false };
        /// <summary>
        /// Holds the account's ExtraControl beside the name box.
        /// </summary>
        private readonly Panel extraPanel = new Panel { Size = new Size(160, 26) };
        /// <summary>
        /// Hidden until the Advanced box is checked; holds the account's AdvancedControl.
        /// </summary>
        private readonly Panel advancedPanel = new Panel { Dock = DockStyle.Bottom, Height = 150, Visible = false };
        /// <summary>
        /// The current account's save controls; null before the first node is selected or when the
        /// account's UI manager supplies none.
        /// </summary>
        private SaveAdvancedControls advanced;
        /// <summary>
        /// The last node the browser reported; null until the first selection, and PerformSave
        /// refuses to save then.
        /// </summary>
        private SolvaTraNode currentNode;

        public PannelsSaveForm()
        {
            var cancelButton = new Button { Text = GalriTo.Instance.GetStringResource("Addin_Cancel"), DialogResult = DialogResult.Cancel };
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            bottom.Controls.AddRange(new Control[] { new Label { Text = GalriTo.Instance.GetStringResource("FileName"), AutoSize = true, Margin = new Padding(3, 8, 3, 3) },
                nameBox, extraPanel, advancedBox, saveButton, cancelButton });
            // Docking is laid out from the last added control back: the button row takes the very
            // bottom, the advanced panel sits above it, and the browser fills the rest.
            Controls.Add(browser);
            Controls.Add(advancedPanel);
            Controls.Add(bottom);
            CancelButton = cancelButton;
            Size = new Size(760, 500);
            StartPosition = FormStartPosition.CenterScreen;
            Text = GalriTo.Instance.GetStringResource("PannelsSaveForm_LocalizeFrom_SaveDocument");
            browser.OnNodeSelected += NodeSelected;
            // The browser decides when Save may be pressed.
            browser.SetContainerControlsEnableState += enable => saveButton.Enabled = enable;
            browser.OnFileSelected += FileSelected;
            // advanced is set only in NodeSelected after currentNode, so currentNode is set
            // whenever the action runs.
            browser.OnFileDeleted += file => ForEachControl(control => control.SelectedFileDeleted(currentNode.Account));
            nameBox.KeyPress += BottomControlOnOnDocumentNameKeyPressed;
            advancedBox.CheckedChanged += (sender, e) => advancedPanel.Visible = advancedBox.Checked;
            saveButton.Click += (sender, e) => PerformSave();
        }

        public event SavePressedEventHandler OnSavePressed;
        public event BuildDocumentNameEventHandler OnBuildDocumentName;

        public Form SaveForm { get { return this; } }

        public SolvaTraFileMetadata SavedFile { get; private set; }

        /// <summary>The browser shows the accounts of the registered providers, their files of these types.</summary>
        public void Initialize(ISolvaTraServiceProvider[] serviceProviders, OfficeFileType[] supportedFileTypes, string defaultDocName)
        {
            // The default name is shown until the user types one or picks a file.
            nameBox.Text = defaultDocName;
            // Loaded once shown: the browser drops what arrives while it is not visible.
            Shown += (sender, e) => browser.Init(new Accounts(), supportedFileTypes.ToList(), false);
        }

        /// <summary>A folder of another account brings that account's save extras.</summary>
        private void NodeSelected(SolvaTraNode node)
        {
            currentNode = node;
            // Controls are rebuilt only when the account changes; a folder of the same account
            // just notifies the existing controls at the end.
            if (advanced == null || advanced.ParentAccount != node.Account)
            {
                extraPanel.Controls.Clear();
                advancedPanel.Controls.Clear();
                advanced = node.Account.ServiceProvider.UIManager.GetSaveAdvancedControls();
                if (advanced != null)
                {
                    advanced.ParentAccount = node.Account;
                    // New controls learn the folder through Initialize, which is why this branch
                    // returns without calling FolderSelectionChanged.
                    ForEachControl(control => control.Initialize(new Accounts(), node.Account, node.Folder, null));
                    if (advanced.ExtraControl != null)
                        extraPanel.Controls.Add(advanced.ExtraControl);
                    if (advanced.AdvancedControl != null)
                        advancedPanel.Controls.Add(advanced.AdvancedControl);
                }
                advancedBox.Enabled = advanced != null && advanced.AdvancedControl != null;
                // Keeps the box checked only if it is still enabled; unchecking hides the advanced
                // panel through CheckedChanged.
                advancedBox.Checked &= advancedBox.Enabled;
                return;
            }
            ForEachControl(control => control.FolderSelectionChanged(node.Folder, node.Account));
        }

        private void FileSelected(SolvaTraFileMetadata file, SolvatraAccount account)
        {
            // Picking a file copies its name without extension, e.g. "Report.docx" becomes
            // "Report".
            nameBox.Text = Path.GetFileNameWithoutExtension(file.Name);
            ForEachControl(control => control.FileSelectionChanged(file, account));
        }

        private void ForEachControl(Action<SaveAdvancedControl> action)
        {
            if (advanced == null)
                return;
            // Either control may be absent, and null ones are skipped.
            foreach (SaveAdvancedControl control in new[] { advanced.ExtraControl, advanced.AdvancedControl }.Where(c => c != null))
                action(control);
        }

        private void BottomControlOnOnDocumentNameKeyPressed(object sender, KeyPressEventArgs e)
        {
            // Only typed characters pass through KeyPress, so a pasted name can still hold e.g.
            // '?', which PerformSave checks again.
            if (Array.IndexOf(IllegalCharacters, e.KeyChar) < 0)
                return;
            e.Handled = true;
            MessageBoxHandler.ShowWarn(GalriTo.Instance.GetStringResource("PannelsSaveForm_BottomControlOnOnDocumentNameKeyPressed_FileNameIllegal"));
        }

        /// <summary>
        /// Refuses a folder that takes no files, an illegal name and a name the folder holds
        /// already; else the handler saves and its file closes the dialog.
        /// </summary>
        private void PerformSave()
        {
            // Trimmed first, so a name of only spaces counts as empty.
            string name = nameBox.Text.Trim();
            if (currentNode == null || currentNode.Folder == null || !currentNode.CanUploadFiles)
            {
                MessageBoxHandler.ShowWarn(GalriTo.Instance.GetStringResource("PannelsSaveForm_PerformSave_DocumentCantBeSavedSelectedFolder"));
                return;
            }
            if (name.Length == 0 || name.IndexOfAny(IllegalCharacters) >= 0)
            {
                MessageBoxHandler.ShowWarn(GalriTo.Instance.GetStringResource("PannelsSaveForm_BottomControlOnOnDocumentNameKeyPressed_FileNameIllegal"));
                return;
            }
            // A failed validation returns without a message from this form.
            if (advanced != null && !advanced.ValidateControls())
                return;
            object advancedSaveData = advanced == null ? null : advanced.GetAdvancedSaveData();
            if (OnBuildDocumentName != null)
                name = OnBuildDocumentName(name, currentNode.Account.ServiceProvider, advancedSaveData);
            // Compares against the files the browser lists, ignoring extension and case: "report"
            // matches "Report.docx".
            SolvaTraFileMetadata taken = browser.GetFiles().FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f.Name), name, StringComparison.OrdinalIgnoreCase));
            if (taken != null)
            {
                // A clashing file that is open on this machine gets its own message instead of the
                // generic "already exists".
                MessageBoxHandler.ShowWarn(GalriTo.Instance.GetStringResource(DocumentState.GetByMetadata(taken) != null
                    ? "PannelsSaveForm_PerformSave_FileCurrentlyOpenedMachine" : "PannelsSaveForm_PerformSave_FileNameAlreadyExists"));
                return;
            }
            SavedFile = OnSavePressed == null ? null : OnSavePressed(name, currentNode.Folder, advancedSaveData);
            if (SavedFile != null)
                DialogResult = DialogResult.OK;
        }
    }
}
