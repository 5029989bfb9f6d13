/*
 * Save dialog contract. Both delegates here take the document name and an untyped advancedSaveData
 * object; OnBuildDocumentName returns a string name, while OnSavePressed returns the
 * SolvaTraFileMetadata type also exposed as SavedFile.
 */
using System;
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces.SaveForm
{
    public delegate string BuildDocumentNameEventHandler(string documentName, ISolvaTraServiceProvider serviceProvider, object advancedSaveData);

    public interface ISaveForm : IDisposable
    {
        Form SaveForm { get; }
        SolvaTraFileMetadata SavedFile { get; }

        event SavePressedEventHandler OnSavePressed;
        event BuildDocumentNameEventHandler OnBuildDocumentName;

        void Initialize(ISolvaTraServiceProvider[] serviceProviders, OfficeFileType[] supportedFileTypes, string defaultDocName);
        DialogResult ShowDialog();
    }

    public delegate SolvaTraFileMetadata SavePressedEventHandler(string documentName, SolvaTraFolder selectedFolder, object advancedSaveData);
}
