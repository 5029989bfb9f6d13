/*
 * Implements IMergeHandler for a Word document by turning down every merge request except Preview,
 * which copies the newer version's file to a temporary path and hands that path back; the reported
 * capabilities allow and show a preview only, and the save hooks do nothing.
 */
using System;
using System.IO;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;
using Word = Microsoft.Office.Interop.Word;

namespace IxriVia.Merge
{
    /// <summary>
    /// Word documents are not merged: the newer version is only offered as a preview (a private
    /// copy the caller opens read-only).
    /// </summary>
    public class WordMergeHandler : IMergeHandler
    {
        private readonly Word.Document document;

        public WordMergeHandler(Word.Document document)
        {
            ArgChecker.AssertArgNotNull(document, nameof(document));
            this.document = document;
        }

        public MergeCapabilities Capabilities
        {
            // A new object on each read, with only the two preview flags set; every other
            // capability keeps its default.
            get { return new MergeCapabilities { CanPreviewMerge = true, ShowPreviewMerge = true }; }
        }

        /// <summary>
        /// Fixed at false, so co-authoring is not offered whatever BaseLineFilePath holds.
        /// </summary>
        public bool AllowCoAuthoring { get { return false; } }
        public string BaseLineFilePath { get; set; }
        public BaseLineVersionInfo BaseLineVersionInfo { get; set; }

        public string Preview(string newVersionPath)
        {
            string previewPath = TempFileHandler.GetTempFilePathByBase(newVersionPath);
            // Overwrite is true, so a file already at the temporary path is replaced rather than
            // raising an IOException.
            File.Copy(newVersionPath, previewPath, true);
            return previewPath;
        }

        public void AutoMerge(string newVersionPath) { throw NotOffered(); }
        public void ManualMerge(string newVersionPath) { throw NotOffered(); }
        public void ReplaceContent(string newVersionPath) { throw NotOffered(); }

        /// <summary>
        /// Builds the exception without throwing it, so each refusing member throws it itself.
        /// </summary>
        private NotSupportedException NotOffered()
        {
            return new NotSupportedException("Word documents are only previewed, not merged: " + document.FullName);
        }

        public bool BeforeSave() { return false; }
        public void AfterSave() { }
        public IMergeSession StartBackgroundMergeSession(string newVersionPath) { return null; }
    }
}
