using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;

namespace IxriVia.Search
{
    /// <summary>
    /// Finds a picture for the document: the user gives the search words and the address of the
    /// picture found; Insert pastes it into the document, Copy leaves it on the clipboard.
    /// </summary>
    public class SearchForm : Form
    {
        private readonly TextBox queryBox;
        private readonly TextBox addressBox;
        private readonly Button insertButton;
        private readonly Button copyButton;

        public SearchForm(string text, bool imageSearch)
        {
            GalriTo resources = GalriTo.Instance;
            Text = resources.GetStringResource(imageSearch ? "IxriViaModule_SetLocalizedCaptions_ImageSearch" : "IxriViaModule_SetLocalizedCaptions_WebSearch");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(460, 110);
            queryBox = new TextBox { Location = new Point(12, 12), Width = 436, Text = text ?? string.Empty };
            var addressLabel = new Label { Location = new Point(12, 45), AutoSize = true, Text = resources.GetStringResource("SearchForm_InitializeComponent_Address") };
            addressBox = new TextBox { Location = new Point(80, 42), Width = 368 };
            insertButton = new Button { Location = new Point(210, 75), Text = "Insert" };
            copyButton = new Button { Location = new Point(292, 75), Text = "Copy" };
            var cancel = new Button { Location = new Point(374, 75), Text = "Cancel", DialogResult = DialogResult.Cancel };
            insertButton.Click += (sender, e) => TakeSource(true);
            copyButton.Click += (sender, e) => TakeSource(false);
            Controls.AddRange(new Control[] { queryBox, addressLabel, addressBox, insertButton, copyButton, cancel });
            AcceptButton = insertButton;
            CancelButton = cancel;
        }

        /// <summary>The picture taken; null while none was taken.</summary>
        public Image Source { get; private set; }

        /// <summary>True when the user asked to insert the picture into the document.</summary>
        public bool Paste { get; private set; }

        public string GetSourceUrl()
        {
            return addressBox.Text.Trim();
        }

        /// <summary>Loads the picture from its address and puts it on the clipboard.</summary>
        private void TakeSource(bool paste)
        {
            try
            {
                byte[] data;
                using (var client = new WebClient())
                {
                    data = client.DownloadData(GetSourceUrl());
                }
                Source = Image.FromStream(new MemoryStream(data));
                Clipboard.SetImage(Source);
                Paste = paste;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Error("Cannot take the picture " + GetSourceUrl(), ex);
                Source = null;
                MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource("SearchForm_insertButtonClick_ErrorWhileInsertingContent"));
            }
        }
    }
}
