/*
 * Uploads a local file to Google Docs and returns its metadata. It also holds helpers for URL
 * splitting, file names and temporary files, plus the provider's data sections and capabilities.
 * UploadFile logs in, uploads through UploadFile2, reads the returned entry with ReadDocumentEntry
 * and moves it to the target folder with MoveFile2. If the upload fails with "401" in the
 * exception text, it looks the file up by title and moves that instead. Other failures before
 * completion go to HandleException.
 */
using System;
using System.Linq;

using System.IO;

using Google.GData.Client;
using Google.GData.AccessControl;
using Google.GData.Documents;

using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.DataSections;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common;
using MeldeDex;
using SolvaTra.Contacts.Controls;

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleDocsServiceProvider : AbstractServiceProvider
    {
        /// <summary>
        /// Returns metadata for the uploaded file, or for a file found by title when the remote
        /// upload is refused. fileName must be non-empty and folder non-null. documentName is not
        /// checked here, and a blank one makes the title lookup use fileName.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public override SolvaTraFileMetadata UploadFile(string fileName, string documentName, SolvaTraFolder folder, bool convert)
        {
            WriteDebug(GetLogger(), StringTable.Messages.mk1X6cchw(76796));
            AssertArgNotNullOrEmpty(fileName, StringTable.Messages.mk1X6cchw(76890));
            AssertArgNotNull(folder, StringTable.Messages.mk1X6cchw(76910));

            SolvaTraFileMetadata ret = null;

            WriteDebug(GetLogger(), "== GoogleDocsServiceProvider.UploadFile: " + fileName + " to " + documentName + ", " + GetFolderUniqueId(folder));

            // Logs in with the credentials field before any remote call, so UploadFile2 and
            // MoveFile2 run on a logged-in service.
            Login(credentials);

            // Set once UploadFile2 returns. Only failures thrown before that point can take the
            // local fallback.
            bool OpenedRemoteSuccessfully = false;
            // Set only as the try block's last step, so it is still false whenever the catch block
            // runs.
            bool OaRemoteException = false;

            try
            {
                WriteDebug(GetLogger(), "== Attempting remote");


                // When the name contains this marker, the source file's extension is appended:
                // fileName "C:\in\plan.docx" adds ".docx" to documentName.
                if (documentName.Contains(StringTable.Messages.mk1X6cchw(77218)))
                    documentName = documentName + Path.GetExtension(fileName);

                DocumentEntry newDocument = UploadFile2(fileName, documentName, convert);

                OpenedRemoteSuccessfully = true;

                WriteDebug(GetLogger(), "== Got back a new DocumentEntry");

                ret = ReadDocumentEntry(newDocument);
                // The folder goes with the new file, so the offline cache can keep it under its folder.
                ret.Parent = folder;
                ret.ParentId = folder.UniqueId;

                WriteDebug(GetLogger(), "== Got the ISolvaTraDocument for it");

                // Folders whose id matches either of these two values skip the move, and the file
                // stays where the upload put it.
                if (GetFolderUniqueId(folder) != StringTable.Messages.mk1X6cchw(77474)
                    && GetFolderUniqueId(folder) != StringTable.Messages.mk1X6cchw(77486))
                {
                    WriteDebug(GetLogger(), "== Trying to move to another provider/main");
                    MoveFile2(this, ret, null, folder);
                    WriteDebug(GetLogger(), "== Moved");
                }

                OaRemoteException = true;
            }
            catch(Exception e)
            {
                WriteDebug(GetLogger(), "== Remote exception: " + e);
                // ToString covers the message, the stack trace and any inner exceptions, so "401"
                // anywhere in that text selects the local path.
                if (!OpenedRemoteSuccessfully 
                    && (e.ToString().IndexOf("401") != -1))
                {
                    WriteDebug(GetLogger(), "== Opening local");

                    string document = fileName;

                    // The title lookup uses documentName when it has non-blank text; otherwise it
                    // uses the whole fileName string, path included.
                    if(documentName != null && documentName.Trim().Length > 0)
                    {
                        document = documentName;
                    }
                    ret = FindFileByTitle(document);
                    WriteDebug(GetLogger(), "== Localed");


                    // Errors from this move are only logged, and the metadata found by title is
                    // still returned.
                    try {
                        if (GetFolderUniqueId(folder) != StringTable.Messages.mk1X6cchw(78222)
                            && GetFolderUniqueId(folder) != StringTable.Messages.mk1X6cchw(78234))
                        {
                            WriteDebug(GetLogger(), "== Trying to move the local file");
                            MoveFile2(this, ret, null, folder);
                            WriteDebug(GetLogger(), "== File move request complete");
                        }
                    } catch {
                        WriteDebug(GetLogger(), "== Error moving the local");
                    }
                }
                else if(!OaRemoteException 
                    && e.ToString().IndexOf("401") == -1)
                {
                    WriteDebug(GetLogger(), "== Throwing back");
                    HandleException(e);
                }
            }

            WriteDebug(GetLogger(), "== Upload complete");
            return ret;
        }

        /// <summary>
        /// Sets address to the text after the last match of the first separator, skipping three
        /// characters from the match start. The whole url is used when there is no match. host is
        /// the part of address before the first match of the second separator. Example: a match at
        /// index 4 in a 20-character url gives an address of characters 7 through 19.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        private void SplitUrl(string url, out string address, out string host)
        {
            WriteDebug(GetLogger(), "== GoogleDocsSP.DocumentNameFromFilename");
            AssertArgNotNullOrEmpty(url, StringTable.Messages.mk1X6cchw(79210));

            int index = -1;

            // Blank input gives empty address and host, so both out values are always assigned.
            if (url == null || url.Trim().Length == 0)
            {
                address = string.Empty;
                host = string.Empty;
            }
            else
            {
                index = url.LastIndexOf(StringTable.Messages.mk1X6cchw(79228));
                if (index == -1)
                {
                    address = url;
                }
                else
                {
                    address = url.Substring(index + 3, url.Length - index - 3);
                }

                index = address.IndexOf(StringTable.Messages.mk1X6cchw(79238));
                if (index == -1)
                {
                    host = address;
                }
                else
                {
                    host = address.Substring(0, index);
                }
            }

            WriteDebug(GetLogger(), StringTable.Messages.mk1X6cchw(79244));
        }

        /// <summary>
        /// Each character the platform forbids in file names becomes '_': "Q1/Q2" turns into
        /// "Q1_Q2".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        private static string SanitizeFileName(string inFileName)
        {
            // All chars that cause problems
            char[] badChars = Path.GetInvalidFileNameChars();

            // Replace all occurrences of the bad ones with '_'
            for (int i = 0; i < badChars.Length; i++)
            {
                inFileName = inFileName.Replace(badChars[i], '_');
            }

            return inFileName;
        }

        /// <summary>
        /// Writes the bytes to a temporary file and returns its path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        private static string SaveBytesToFile(byte[] bytes, OfficeFileType fileType, string docName)
        {
            WriteDebug(GetLogger(), StringTable.Messages.mk1X6cchw(79356));

            string fileName = SanitizeFileName(docName);
            string fileNameExt = GetFileExtension(fileType);

            // Re-add the extension
            if (!fileName.EndsWith(fileNameExt, StringComparison.OrdinalIgnoreCase))
            {
                fileName = fileName + fileNameExt;
            }

            string docPath = GetTempFilePath(fileName);

            // FileMode.Create overwrites any file already at that temporary path.
            FileStream tmpFile = new FileStream(docPath, FileMode.Create);
            tmpFile.Write(bytes, 0, bytes.Length);
            tmpFile.Close();

            WriteDebug(GetLogger(), StringTable.Messages.mk1X6cchw(79456));
            return docPath;
        }

        /// <summary>
        /// Builds five list sections. Each is fed by its own getter delegate, has its own title and
        /// uses a panel that passes item changes to ApplyMetadataUpdate. The returned order,
        /// collaborators first and starred last, differs from the order they are built in.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public override SolvaTraSection[] GetDataSections()
        {
            // One delegate is shared by all five panels, so every panel reports changes the same
            // way.
            Action<ISolvaTraObject> toggle = ApplyMetadataUpdate;

            SolvaTraSectionItemListData sharedData = new SolvaTraSectionItemListData(GetSharedFiles);
            SetSectionItemTitle(sharedData, StringTable.Messages.mk1X6cchw(78890));

            SolvaTraSection sharedSection = new SolvaTraSection();
            SetSectionData(sharedSection, sharedData);
            SetSectionPanel(sharedSection, new ItemListPanel(toggle, typeof(ListItemLabel), 10, 5));

            SolvaTraSectionItemListData collaborators = new SolvaTraSectionItemListData(GetCollaborators);
            SetSectionItemTitle(collaborators, StringTable.Messages.mk1X6cchw(78940));

            SolvaTraSection collaboratorsSection = new SolvaTraSection();
            SetSectionData(collaboratorsSection, collaborators);
            // This panel alone uses CollaboratorItem rows; the other four use ListItemLabel.
            SetSectionPanel(collaboratorsSection, new ItemListPanel(toggle, typeof(CollaboratorItem), 10, 5));

            SolvaTraSectionItemListData subItemsData = new SolvaTraSectionItemListData(GetSubItems);
            SetSectionItemTitle(subItemsData, StringTable.Messages.mk1X6cchw(78970));

            SolvaTraSection subItemsSection = new SolvaTraSection();
            SetSectionData(subItemsSection, subItemsData);
            SetSectionPanel(subItemsSection, new ItemListPanel(toggle, typeof(ListItemLabel), 10, 5));

            SolvaTraSectionItemListData starredData = new SolvaTraSectionItemListData(GetStarredFiles);
            SetSectionItemTitle(starredData, StringTable.Messages.mk1X6cchw(79006));

            SolvaTraSection starredSection = new SolvaTraSection();
            SetSectionData(starredSection, starredData);
            SetSectionPanel(starredSection, new ItemListPanel(toggle, typeof(ListItemLabel), 10, 5));

            SolvaTraSectionItemListData childFilesData = new SolvaTraSectionItemListData(GetChildFiles);
            SetSectionItemTitle(childFilesData, StringTable.Messages.mk1X6cchw(79044));

            SolvaTraSection childFilesSection = new SolvaTraSection();
            SetSectionData(childFilesSection, childFilesData);
            SetSectionPanel(childFilesSection, new ItemListPanel(toggle, typeof(ListItemLabel), 10, 5));

            return new SolvaTraSection[] { collaboratorsSection, sharedSection, subItemsSection, childFilesSection, starredSection };
        }

        /// <summary>
        /// Creates the capabilities object only if it is missing. The flags and type list are
        /// overwritten on every call: no moving or editing, viewing allowed, and PDF as the only
        /// supported file type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        private void InitializeCapabilities()
        {
            if (Capabilities == null)
            {
                Capabilities = new SolvaTraProviderCapabilities();
            }

            Capabilities.CanMove = false;
            Capabilities.CanEdit = false;
            Capabilities.CanView = true;
            Capabilities.SupportedFileTypes = new OfficeFileType[] { OfficeFileType.Pdf };
        }
    }
}
