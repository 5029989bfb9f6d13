using System;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Core;
using SolvaTra.Common.Objects;
using SolvaTra.Resources.LanguageResources;

namespace MeldeDex
{
    /// <summary>
    /// Task pane bar of an online document: a title and the comments its service provider holds
    /// on the file, one row each.
    /// </summary>
    public class ServiceInfoBar : UserControl
    {
        private readonly Label titleLabel;
        private readonly FlowLayoutPanel itemsPanel;

        public ServiceInfoBar()
        {
            titleLabel = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft, Text = GlobalResources.ServiceInfoBar_ServiceInfoBar_Comments };
            itemsPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            Controls.Add(itemsPanel);
            Controls.Add(titleLabel);
        }

        public Color TitleBackColor { get { return titleLabel.BackColor; } set { titleLabel.BackColor = value; } }
        public Font TitleFont { get { return titleLabel.Font; } set { titleLabel.Font = value; } }
        public Color TitleFontColor { get { return titleLabel.ForeColor; } set { titleLabel.ForeColor = value; } }

        /// <summary>
        /// Shows the comments of the document's online file; a local document shows none.
        /// </summary>
        public void AttachDocument(object document)
        {
            itemsPanel.Controls.Clear();
            DocumentState state = DocumentState.GetByDocumentObject(document);
            if (state == null || state.IsLocal)
                return;

            SolvaTraFileMetadata metadata = state.FileMetadata;
            SolvaTraComment[] comments = metadata.Provider.GetComments(metadata) ?? new SolvaTraComment[0];
            foreach (SolvaTraComment comment in comments)
            {
                string author = comment.User == null ? string.Empty : comment.User + ": ";
                itemsPanel.Controls.Add(new Label { AutoSize = true, MaximumSize = new Size(Math.Max(Width - 8, 50), 0), Text = author + comment.Text });
            }
        }
    }
}
