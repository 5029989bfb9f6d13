/*
 * Keeps a process-wide record of which document objects currently have an upload manager.
 * GetUploadManager adds the object to a static set and returns a manager bound to it, and
 * disposing that manager removes the object again, so a using block limits the registration to the
 * upload. IsDocumentUploaded reads the same set, and every access locks on it so callers on
 * different threads see a consistent state.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Utilities;
using StringResources;

namespace IxriVia.Core
{
    public class AsyncUploadFileManager : IDisposable
    {
        #region Static Methods & Properties

        public const int UploadAsyncStartedPopupTimeout = 4000; //ms
        public const int UploadAsyncFinishedPopupTimeout = 4000; //ms

        /// <summary>
        /// Holds each document object at most once, compared by its type's default equality. A
        /// second GetUploadManager for the same object adds nothing, so the first Dispose from
        /// either manager unregisters it.
        /// </summary>
        private static readonly HashSet<object> m_uploadedDocumentObjs = new HashSet<object>();

        public static bool IsDocumentUploaded(object documentObj)
        {
            ArgChecker.AssertArgNotNull(documentObj, ResourceStrings.ucqPVPIPs(48934));
            lock (m_uploadedDocumentObjs)
            {
                return m_uploadedDocumentObjs.Contains(documentObj);
            }
        }

        public static AsyncUploadFileManager GetUploadManager(object documentObj)
        {
            ArgChecker.AssertArgNotNull(documentObj, ResourceStrings.ucqPVPIPs(48960));

            lock (m_uploadedDocumentObjs)
            {
                if (!m_uploadedDocumentObjs.Contains(documentObj))
                {
                    m_uploadedDocumentObjs.Add(documentObj);
                }
            }

            return new AsyncUploadFileManager(documentObj);
        }

        #endregion

        #region Private instance fields

        private readonly object m_DocumentObj;

        #endregion

        #region Constructor & Destructors

        /// <summary>
        /// Private, so instances come only from GetUploadManager, which has already registered the
        /// object before construction.
        /// </summary>
        private AsyncUploadFileManager(object documentObj)
        {
            ArgChecker.AssertArgNotNull(documentObj, ResourceStrings.ucqPVPIPs(48986));
            this.m_DocumentObj = documentObj;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            lock (m_uploadedDocumentObjs)
            {
                if (m_uploadedDocumentObjs.Contains(m_DocumentObj))
                {
                    m_uploadedDocumentObjs.Remove(m_DocumentObj);
                }
            }
        }

        #endregion
    }
}
