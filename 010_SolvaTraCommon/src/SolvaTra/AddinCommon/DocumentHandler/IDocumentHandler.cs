namespace SolvaTra.AddinCommon.DocumentHandler
{
    /// <summary>
    /// One open Office document (workbook, document, presentation) as the add-in sees it.
    /// </summary>
    public interface IDocumentHandler
    {
        /// <summary>
        /// The host's document object.
        /// </summary>
        object Document { get; }

        /// <summary>
        /// The full path of the document file; empty while it was never saved.
        /// </summary>
        string DocumentPath { get; }

        bool IsVisible { get; }
        bool IsReadOnly { get; }
    }
}
