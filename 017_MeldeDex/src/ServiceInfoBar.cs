using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Core;
using SolvaTra.Common.Objects;
using SolvaTra.Resources.LanguageResources;

namespace MeldeDex
{
    /// <summary>
    /// Task pane bar of an online document: a title and the comments pane its service provider
    /// gives for the file (IProviderUIManager.GetCommentsControl).
    /// </summary>
    public class ServiceInfoBar : UserControl
    {
        private readonly Label titleLabel;
        private Control commentsControl;

        public ServiceInfoBar()
        {
            titleLabel = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft, Text = GlobalResources.ServiceInfoBar_ServiceInfoBar_Comments };
            Controls.Add(titleLabel);
        }

        public Color TitleBackColor { get { return titleLabel.BackColor; } set { titleLabel.BackColor = value; } }
        public Font TitleFont { get { return titleLabel.Font; } set { titleLabel.Font = value; } }
        public Color TitleFontColor { get { return titleLabel.ForeColor; } set { titleLabel.ForeColor = value; } }

        /// <summary>
        /// Hosts the comments pane of the document's online file; a local document, or a provider
        /// that gives none, shows no comments. The pane shown before is disposed (its monitor stops).
        /// </summary>
        public void AttachDocument(object document)
        {
            if (commentsControl != null)
            {
                Controls.Remove(commentsControl);
                commentsControl.Dispose();
                commentsControl = null;
            }
            DocumentState state = DocumentState.GetByDocumentObject(document);
            if (state == null || state.IsLocal)
                return;

            SolvaTraFileMetadata metadata = state.FileMetadata;
            commentsControl = metadata.Provider.UIManager.GetCommentsControl(metadata);
            if (commentsControl == null)
                return;
            commentsControl.Dock = DockStyle.Fill;
            Controls.Add(commentsControl);
            commentsControl.BringToFront();
        }
    }
}
