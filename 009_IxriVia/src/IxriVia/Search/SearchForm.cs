/*
 * Builds the search dialog in code and drives it from control events. Shown runs a first search
 * when words were passed in; RunSearch asks the service for XML, fills the result list and the
 * parallel url list, and shows any spelling suggestion. Picking a result copies its url into the
 * address box, which is the one place Download reads from, so typed and picked addresses go
 * through the same preview and take path. Insert and Copy both download the picture, put it on the
 * clipboard, set Source and Paste, and close the dialog with OK for the caller to read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;

namespace IxriVia.Search
{
    /// <summary>
    /// Finds a picture for the document: searches the search service (the SearchServiceUrl
    /// setting) with the words given, lists the pictures found, previews the one picked (or the
    /// picture at the address typed); Insert pastes it into the document, Copy leaves it on the
    /// clipboard.
    /// </summary>
    public class SearchForm : Form
    {
        // The size and type filters: the resource key of each choice and the value sent for it.
        private static readonly string[,] Sizes = { { "SearchForm_LocalizeUI_AnySize", "" }, { "SearchForm_LocalizeUI_Small", "small" }, { "SearchForm_LocalizeUI_Medium", "medium" }, { "SearchForm_LocalizeUI_Large", "large" }, { "SearchForm_LocalizeUI_ExtraLarge", "extralarge" } };
        /// <summary>
        /// Each row pairs with a combo item by index: Filter adds one item per row in order, so
        /// SelectedIndex picks the row whose second column is sent, e.g. the third size item sends
        /// size=medium, and an "any" row sends an empty value.
        /// </summary>
        private static readonly string[,] Types = { { "SearchForm_LocalizeUI_AnyType", "" }, { "SearchForm_LocalizeUI_Face", "face" }, { "SearchForm_LocalizeUI_Photo", "photo" }, { "SearchForm_LocalizeUI_ClipArt", "clipart" }, { "SearchForm_LocalizeUI_LineDrawings", "line" } };

        private readonly GalriTo resources = GalriTo.Instance;
        private readonly TextBox queryBox;
        private readonly ComboBox sizeBox;
        private readonly ComboBox typeBox;
        private readonly Label didYouMeanLabel;
        private readonly LinkLabel suggestionLink;
        private readonly Label statusLabel;
        private readonly ListBox resultsList;
        /// <summary>
        /// Kept in step with resultsList.Items: each picture adds one entry to both and NewSearch
        /// clears both, so a list index is also an index into this list.
        /// </summary>
        private readonly List<string> resultUrls = new List<string>();
        private readonly PictureBox preview;
        private readonly TextBox addressBox;

        public SearchForm(string text, bool imageSearch)
        {
            Text = resources.GetStringResource(imageSearch ? "IxriViaModule_SetLocalizedCaptions_ImageSearch" : "IxriViaModule_SetLocalizedCaptions_WebSearch");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 420);
            // A null text becomes empty so the Trim in the Shown handler cannot fail.
            queryBox = new TextBox { Location = new Point(12, 12), Width = 400, Text = text ?? string.Empty };
            var searchButton = new Button { Location = new Point(420, 10), Width = 95, Text = resources.GetStringResource("SearchForm_SearchForm_Search") };
            var newSearchButton = new Button { Location = new Point(525, 10), Width = 103, Text = resources.GetStringResource("SearchForm_InitializeComponent_NewSearch") };
            sizeBox = Filter(Sizes, 12);
            typeBox = Filter(Types, 180);
            didYouMeanLabel = new Label { Location = new Point(350, 45), AutoSize = true, Visible = false, Text = resources.GetStringResource("SearchForm_InitializeComponent_DidYouMean") };
            suggestionLink = new LinkLabel { Location = new Point(450, 45), AutoSize = true, Visible = false };
            // Mnemonics are off because the status text can end with the query url, whose
            // ampersands would otherwise be taken as access-key markers and hidden.
            statusLabel = new Label { Location = new Point(12, 72), Size = new Size(616, 20), UseMnemonic = false };
            resultsList = new ListBox { Location = new Point(12, 95), Size = new Size(250, 250) };
            preview = new PictureBox { Location = new Point(272, 95), Size = new Size(356, 225), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
            var copyrightLabel = new Label { Location = new Point(272, 325), AutoSize = true, Text = resources.GetStringResource("PreviewPic_SetPicture_ImageSubjectCopyright") };
            var addressLabel = new Label { Location = new Point(12, 358), AutoSize = true, Text = resources.GetStringResource("SearchForm_InitializeComponent_Address") };
            addressBox = new TextBox { Location = new Point(80, 355), Width = 488 };
            var goButton = new Button { Location = new Point(576, 353), Width = 52, Text = resources.GetStringResource("SearchForm_InitializeComponent_Go") };
            var insertButton = new Button { Location = new Point(386, 387), Text = resources.GetStringResource("Addin_Insert") };
            var copyButton = new Button { Location = new Point(468, 387), Text = resources.GetStringResource("PreviewPic_InitializeComponent_Copy") };
            var cancel = new Button { Location = new Point(553, 387), Text = resources.GetStringResource("Addin_Cancel"), DialogResult = DialogResult.Cancel };
            searchButton.Click += (sender, e) => RunSearch();
            newSearchButton.Click += (sender, e) => NewSearch();
            // The suggestion replaces the words before RunSearch runs, because RunSearch reads the
            // query from queryBox.
            suggestionLink.LinkClicked += (sender, e) => { queryBox.Text = suggestionLink.Text; RunSearch(); };
            resultsList.SelectedIndexChanged += (sender, e) =>
            {
                // SelectedIndex is -1 when nothing is selected, for instance after the list is
                // cleared, and that index must not reach resultUrls.
                if (resultsList.SelectedIndex < 0) return;
                // The address is set first because ShowPreview downloads whatever the address box
                // holds.
                addressBox.Text = resultUrls[resultsList.SelectedIndex];
                ShowPreview();
            };
            goButton.Click += (sender, e) => ShowPreview();
            insertButton.Click += (sender, e) => DownloadPictureToClipboard(true);
            copyButton.Click += (sender, e) => DownloadPictureToClipboard(false);
            // The search runs once the form is visible, so the window is on screen while the
            // request blocks.
            Shown += (sender, e) => { if (queryBox.Text.Trim().Length > 0) RunSearch(); };
            Controls.AddRange(new Control[] { queryBox, searchButton, newSearchButton, sizeBox, typeBox, didYouMeanLabel, suggestionLink, statusLabel, resultsList,
                preview, copyrightLabel, addressLabel, addressBox, goButton, insertButton, copyButton, cancel });
            // Enter runs a search and Escape cancels the dialog.
            AcceptButton = searchButton;
            CancelButton = cancel;
        }

        /// <summary>The picture taken; null while none was taken.</summary>
        public Image Source { get; private set; }

        /// <summary>True when the user asked to insert the picture into the document.</summary>
        public bool Paste { get; private set; }

        public string GetSourceUrl()
        {
            // Trimmed because the user can type the address as well as pick it.
            return addressBox.Text.Trim();
        }

        private ComboBox Filter(string[,] choices, int left)
        {
            var box = new ComboBox { Location = new Point(left, 42), Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
            for (int i = 0; i < choices.GetLength(0); i++)
                box.Items.Add(resources.GetStringResource(choices[i, 0]));
            // Index 0 is the "any" row, whose empty value leaves that filter open.
            box.SelectedIndex = 0;
            return box;
        }

        private void NewSearch()
        {
            queryBox.Text = addressBox.Text = statusLabel.Text = string.Empty;
            resultsList.Items.Clear();
            resultUrls.Clear();
            preview.Image = null;
            didYouMeanLabel.Visible = suggestionLink.Visible = false;
            queryBox.Focus();
        }

        /// <summary>Asks the search service for the pictures that match the words and the filters, and lists them.</summary>
        private void RunSearch()
        {
            // The words are read before NewSearch empties the box, then written back trimmed.
            string query = queryBox.Text.Trim();
            string url = Properties.Settings.Default.SearchServiceUrl.TrimEnd('/') + "/search?q=" + Uri.EscapeDataString(query)
                + "&size=" + Sizes[sizeBox.SelectedIndex, 1] + "&type=" + Types[typeBox.SelectedIndex, 1];
            NewSearch();
            queryBox.Text = query;
            try
            {
                XElement results;
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    // Runs on the UI thread, so the form waits for the reply; the reply must parse
                    // as XML, with the pictures as "picture" children of the root.
                    results = XElement.Parse(client.DownloadString(url));
                }
                foreach (XElement picture in results.Elements("picture"))
                {
                    // A missing attribute casts to null and shows as empty text; a missing url
                    // stores null, which later empties the address box when that row is picked.
                    resultsList.Items.Add(string.Format("{0} ({1} x {2})", (string)picture.Attribute("name"), (string)picture.Attribute("width"), (string)picture.Attribute("height")));
                    resultUrls.Add((string)picture.Attribute("url"));
                }
                if (resultUrls.Count == 0)
                {
                    // With no pictures the status also shows the url that was asked, so the query
                    // sent can be checked.
                    statusLabel.Text = resources.GetStringResource("SearchForm_BrowserDocumentCompleted_NoPicturesFound") + " " + url;
                }
                // The suggestion is an optional attribute on the root; without it the "did you
                // mean" pair stays hidden after NewSearch.
                string suggestion = (string)results.Attribute("suggestion");
                if (!string.IsNullOrEmpty(suggestion))
                {
                    suggestionLink.Text = suggestion;
                    didYouMeanLabel.Visible = suggestionLink.Visible = true;
                }
            }
            catch (Exception ex)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Error("Cannot search " + url, ex);
                // Any failure, network or XML, lands here with the list already cleared by
                // NewSearch, and the status shows this message followed directly by the url.
                statusLabel.Text = resources.GetStringResource("SearchForm_BrowserDocumentCompleted_NoPicturesFound1") + url;
            }
        }

        private Image Download()
        {
            using (var client = new WebClient())
            {
                // The memory stream is left open because GDI+ needs the stream for as long as the
                // image lives.
                return Image.FromStream(new MemoryStream(client.DownloadData(GetSourceUrl())));
            }
        }

        /// <summary>Shows the picture at the address.</summary>
        private void ShowPreview()
        {
            try
            {
                statusLabel.Text = string.Empty;
                preview.Image = Download();
            }
            catch (Exception ex)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Error("Cannot load the picture " + GetSourceUrl(), ex);
                // A failed load clears the preview, so an earlier picture does not appear to
                // belong to the new address.
                preview.Image = null;
                statusLabel.Text = resources.GetStringResource("PreviewPic_DownloadPictureToClipboard_PictureCouldNotBeLoaded");
            }
        }

        /// <summary>Loads the picture from its address and puts it on the clipboard.</summary>
        private void DownloadPictureToClipboard(bool paste)
        {
            try
            {
                statusLabel.Text = resources.GetStringResource("PreviewPic_DownloadPictureToClipboard_WaitPictureDownloaded");
                // Refresh paints the wait text now, since the download below holds the message
                // loop until it ends.
                statusLabel.Refresh();
                Source = Download();
                // Beside the bitmap the picture goes on the clipboard as PNG, the format Office pastes first.
                var data = new DataObject();
                data.SetImage(Source);
                var png = new MemoryStream();
                Source.Save(png, ImageFormat.Png);
                // Rewound so a clipboard reader gets the PNG from its first byte rather than from
                // the end where Save left the stream.
                png.Position = 0;
                data.SetData("PNG", false, png);
                // The true argument keeps the data on the clipboard after the form and the host
                // exit.
                Clipboard.SetDataObject(data, true);
                // Paste and Source are set before the form closes, so the caller can read them
                // once ShowDialog returns OK.
                Paste = paste;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Error("Cannot take the picture " + GetSourceUrl(), ex);
                // After a failure Source is null and the form stays open, so the user can try
                // another picture.
                Source = null;
                statusLabel.Text = string.Empty;
                MessageBoxHandler.ShowError(resources.GetStringResource("SearchForm_InsertButtonClick_ErrorWhileInsertingContent"));
            }
        }
    }
}
