/*
 * Declares the contract between the file browser and its file list. The list reports user actions
 * back through four events: selection, double click, files added and deletion. The caller fills
 * the list through item methods, sets the columns, and can show a wait animation.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace SolvaTra.FileBrowser.Interfaces
{
    /// <summary>
    /// Both file events pass the account along with the metadata, so a handler knows which account
    /// the file belongs to.
    /// </summary>
    public delegate void FileSelected(SolvaTraFileMetadata fileMetadata, SolvatraAccount account);

    public delegate void FileDoubleClick(SolvaTraFileMetadata fileMetadata, SolvatraAccount account);

    public delegate void FilesAdded(SolvatraAccount account);

    /// <summary>
    /// The file list of the browser (FilesListView): the files of the selected folder or of a
    /// search, with the provider's extra columns.
    /// </summary>
    public interface IFilesView
    {
        event FileSelected OnFileSelected;
        event FileDoubleClick OnFileDoubleClick;
        event FilesAdded OnFilesAdded;
        /// <summary>
        /// Deletion uses a plain Action that carries only the metadata, while the other three
        /// events are declared with delegates that also pass the account.
        /// </summary>
        event Action<SolvaTraFileMetadata> OnFileDeleted;

        void StartWaitAnimation();
        void StopWaitAnimation();
        List<SolvaTraFileMetadata> GetFiles();
        void SetColumns(SolvaTraFileBrowserColumn[] columns);
        void AddItem(SolvaTraFileMetadata item, SolvatraAccount account, SolvaTraFolder folder);
        void RemoveItem(SolvaTraFileMetadata item);
        void Clear();
        void SetItems(List<SolvaTraFileMetadata> filesList, SolvaTraFolder parentFolder, SolvatraAccount account, List<OfficeFileType> fileTypes, bool clear);
    }
}
