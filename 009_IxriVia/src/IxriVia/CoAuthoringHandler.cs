using System;
using IxriVia.Merge;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Offline;

namespace IxriVia
{
    /// <summary>
    /// Brings a newer server version of an open document into it: tells the module what the
    /// document's merge handler can do with it, and runs the preview, merges or the overwrite the
    /// user picks where the file's provider allows co-authoring.
    /// </summary>
    internal sealed class CoAuthoringHandler
    {
        public event Action<DocumentState, SolvaTraFileMetadata, MergeCapabilities> OnMergeAvailable;
        public event Action<DocumentState, SolvaTraFileMetadata> OnMergeCompleted;

        public CoAuthoringHandler()
        {
            DocumentState.OnDocumentUpdated += OnDocumentUpdated;
        }

        /// <summary>A newer version was found (by the monitor or a check): the merge choices open.</summary>
        internal void NewVersionFound(DocumentState state, SolvaTraFileMetadata newMetadata)
        {
            IMergeHandler handler = MergeHandlerFactory.GetMergeHandler(state.DocumentHandler.Document);
            MergeCapabilities capabilities = handler != null ? handler.Capabilities : new MergeCapabilities();
            state.MergeCapabilities = capabilities;
            OnMergeAvailable?.Invoke(state, newMetadata, capabilities);
        }

        public void RunPreview(DocumentState state, SolvaTraFileMetadata newMetadata)
        {
            if (!ValidateCoAuthoring(state))
            {
                return;
            }
            string previewPath = GetHandler(state).Preview(Download(newMetadata));
            if (!string.IsNullOrEmpty(previewPath))
            {
                SolvaTra.AddinCommon.OfficeDocumentHelper.OpenDocument(previewPath, true);
            }
        }

        public void RunAutoMerge(DocumentState state, SolvaTraFileMetadata newMetadata)
        {
            if (!ValidateCoAuthoring(state))
            {
                return;
            }
            GetHandler(state).AutoMerge(Download(newMetadata));
            Completed(state, newMetadata);
        }

        public void RunManualMerge(DocumentState state, SolvaTraFileMetadata newMetadata)
        {
            if (!ValidateCoAuthoring(state))
            {
                return;
            }
            GetHandler(state).ManualMerge(Download(newMetadata));
            Completed(state, newMetadata);
        }

        /// <summary>The document takes the online version's content, its own changes dropped.</summary>
        public void RunOverwrite(DocumentState state, SolvaTraFileMetadata newMetadata)
        {
            if (!ValidateCoAuthoring(state))
            {
                return;
            }
            GetHandler(state).ReplaceContent(Download(newMetadata));
            Completed(state, newMetadata);
        }

        private void OnDocumentUpdated(DocumentState state, bool newVersionAvailable)
        {
            if (newVersionAvailable && state.NewMetadata != null)
            {
                NewVersionFound(state, state.NewMetadata);
            }
        }

        /// <summary>The file's provider may refuse co-authoring (it tells the user why).</summary>
        private static bool ValidateCoAuthoring(DocumentState state)
        {
            return state.FileMetadata.Provider.UIManager.ValidateCoAuthoring(state.FileMetadata);
        }

        private static IMergeHandler GetHandler(DocumentState state)
        {
            IMergeHandler handler = MergeHandlerFactory.GetMergeHandler(state.DocumentHandler.Document);
            if (handler == null)
            {
                throw new NotSupportedException("No merge handler for " + state.DocumentHandler.DocumentPath);
            }
            return handler;
        }

        /// <summary>The version's file on this machine: from the server, or the offline cache when offline.</summary>
        internal static string Download(SolvaTraFileMetadata metadata)
        {
            SolvaTraFile file = ServiceCore.IsOffline()
                ? SolvaTraCachingManager.Instance.GetFile(metadata)
                : metadata.Provider.GetFile(metadata);
            if (file == null || string.IsNullOrEmpty(file.LocalFilePath))
            {
                throw new InvalidOperationException("Cannot get the file " + metadata.Name);
            }
            return file.LocalFilePath;
        }

        /// <summary>The document now stands on the merged version.</summary>
        private void Completed(DocumentState state, SolvaTraFileMetadata newMetadata)
        {
            LoggerManager.Logger.Info("Document {0} merged with version {1}", state.DocumentHandler.DocumentPath, newMetadata.UpdateToken);
            state.IsMerged = true;
            state.DocumentMetadataUpdated(newMetadata);
            state.MergeCapabilities = null;
            OnMergeCompleted?.Invoke(state, newMetadata);
        }
    }
}
