/*
 * Maps a VelnoDor account onto the host's provider interface. Each public operation calls
 * VelnoDorRequestHandler and turns the XML reply into host objects through ToFile, ToFolder,
 * ToContact and ToComments. These mappers build the composite 'spaceId;folderId' ids that later
 * calls split apart again with FolderId or Split. The constructor needs the server, because it
 * reads the current user first. It also subscribes to opened documents, so that opening one of
 * this account's files starts a VelnoDorLockManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Contacts.Interfaces;
using Solvatra.Providers.ServiceProviders.VelnoDor.IconManager;
using F = Solvatra.Providers.ServiceProviders.VelnoDor.VelnoDorHelper.ItemFields;

namespace Solvatra.Providers.ServiceProviders.VelnoDor
{
    /// <summary>
    /// A VelnoDor account: workspaces (spaces) with folder trees and versioned files, reached
    /// through VelnoDorRequestHandler. Folder ids are "spaceId;folderId"; a file keeps its space
    /// id and version in its attributes (read by VelnoDorHelper.GetSpaceId/GetVersion).
    /// </summary>
    public class VelnoDorServiceProvider : ISolvaTraServiceProvider
    {
        /// <summary>
        /// Attribute keys for a file's space id and version, read from the string table when the
        /// type loads. ToFile writes both keys. UpdateFile checks the space key to tell whether the
        /// metadata still carries its space.
        /// </summary>
        private static readonly string SpaceIdKey = Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(116);
        private static readonly string VersionKey = Ft76A5aJ8DchmvkQJF.dqxdKvLvAFouq0udKC.X7FWJywZl(348);
        /// <summary>
        /// One request handler per account, built from the token pair. Every server call in this
        /// class goes through it.
        /// </summary>
        private readonly VelnoDorRequestHandler requestHandler;
        private readonly AccountSettings account;

        /// <summary>
        /// Signs in with a credential made by VelnoDorCredentialsValidator (the password holds the
        /// combined access token pair) and reads the current user.
        /// </summary>
        public VelnoDorServiceProvider(AccountSettings account, NetworkCredential credential)
        {
            ArgChecker.AssertArgNotNull(account, "account");
            ArgChecker.AssertArgNotNull(credential, "credential");
            this.account = account;
            string token, secret;
            // The password is split into the access token and its secret; CommonUtilities.Split
            // decides where the split falls.
            CommonUtilities.Split(credential.Password, out token, out secret);
            requestHandler = new VelnoDorRequestHandler(token, secret);
            // The constructor already talks to the server, so if reading the current user fails,
            // no provider is created. CurrentUserId is the 'id' attribute of that reply.
            XElement user = requestHandler.GetUserDetails();
            CurrentUserId = user.GetAttributeVal("id");
            // Falls back to the credential's user name only when the account's name is null; an
            // empty name is kept as it is.
            AccountName = account.UserName ?? credential.UserName;
            Capabilities = new SolvaTraProviderCapabilities
            {
                CanEdit = true, CanView = true, CanMove = true, CanMoveFolders = true, CanDeleteFolders = true,
                CanGetCollaborators = true, CanSearchAllFiles = true, CanStoreAnyFileType = true,
            };
            IconsManager = new VelnoDorIconManager();
            UIManager = new UIManager.VelnoDorUIManager(this);
            // The event is static and fires for documents of every account, so every provider
            // instance receives all of them; StartLockManager filters them.
            DocumentState.OnOnlineDocumentAdded += StartLockManager;
        }

        /// <summary>
        /// A document of this account opened for editing: its shared lock is kept and its other
        /// editors watched by a lock manager, kept in the file's "LockInfo" attribute.
        /// </summary>
        private void StartLockManager(DocumentState state)
        {
            // Documents of other accounts or other providers are ignored.
            if (state.FileMetadata.Provider != this)
                return;
            try
            {
                // Makes one lock query, then one user request per distinct editor id. A file with
                // three editors therefore costs four requests before the manager starts.
                var editors = GetEditorIds(state.FileMetadata).Select(GetUserDetails).ToArray();
                var lockManager = new VelnoDorLockManager(state, editors);
                // The manager is stored before Start is called, so it stays reachable through the
                // file's attributes even if Start throws.
                state.FileMetadata.Attributes["LockInfo"] = lockManager;
                lockManager.Start();
            }
            catch (Exception ex)
            {
                // Any failure only logs a warning: the document stays open, but without a shared
                // lock or editor watching.
                SolvaTra.Common.Log.LoggerManager.Logger.Warn("Could not start co-editing for {0}: {1}", state.FileMetadata.Name, ex);
            }
        }

        /// <summary>
        /// Creates the provider of a VelnoDor account and registers it with the factory.
        /// </summary>
        public static VelnoDorServiceProvider AddAccount(AccountSettings account, NetworkCredential credential)
        {
            var provider = new VelnoDorServiceProvider(account, credential);
            // Registering makes the provider findable by CurrentUserId, which is how
            // CachingManager and VelnoDorAdminHelper pick it out of the factory's instances.
            ServiceProviderFactory.AddProviderInstance(provider);
            return provider;
        }

        public string CurrentUserId { get; private set; }
        public string UniqueId { get { return account.UniqueId; } }
        public string ProviderName { get { return VelnoDorHelper.ProviderName; } }
        /// <summary>
        /// For example, account name 'user1' gives 'user1 (' followed by ProviderName and ')'.
        /// </summary>
        public string DisplayName { get { return AccountName + " (" + ProviderName + ")"; } }
        public string AccountName { get; private set; }
        public SolvaTraProviderCapabilities Capabilities { get; private set; }
        public OfficeApplicationType CurrentApplication { get; set; }
        public ISolvaTraIconsManager IconsManager { get; private set; }
        public IOfflineObjectsFactory OfflineObjectsFactory { get { return PlainOfflineObjectsFactory.Instance; } }
        public IProviderUIManager UIManager { get; set; }

        public void Initialize(string initializationData) { }

        /// <summary>
        /// Names the account in a document's side metadata, so a reopened document finds it again.
        /// </summary>
        public string GetInitializationData() { return account.UniqueId; }

        public bool IsOnline()
        {
            bool fromServer;
            // The returned time is ignored. Only the out flag counts: the account is online
            // whenever the time came from the server.
            requestHandler.GetServerTime(out fromServer);
            return fromServer;
        }

        public bool IsDefinedBySettings(AccountSettings settings)
        {
            // Accounts match by UniqueId alone; null settings never match.
            return settings != null && settings.UniqueId == account.UniqueId;
        }

        #region Mapping

        private SolvaTraFileMetadata ToFile(XElement x)
        {
            // Name fills both Name and Title, and UpdateDate fills both UpdatedTime and
            // LastModified. DateTime.Parse throws on an unreadable date, which fails the whole
            // list being mapped. ParentId has the same 'spaceId;folderId' form as a folder's
            // UniqueId.
            var file = new SolvaTraFileMetadata(this)
            {
                UniqueId = x.GetElementVal("Id"),
                Name = x.GetElementVal("Name"),
                Title = x.GetElementVal("Name"),
                Description = x.GetElementVal(F.Description),
                UpdateToken = x.GetElementVal(F.Version),
                Url = x.GetElementVal(VelnoDorHelper.LinkFields.Url),
                Uri = x.GetElementVal(VelnoDorHelper.LinkFields.Url),
                FileType = SolvaTraObjectHelper.GetTypeFromExtension(x.GetElementVal("Name")),
                UpdatedTime = DateTime.Parse(x.GetElementVal("UpdateDate")),
                LastModified = DateTime.Parse(x.GetElementVal("UpdateDate")),
                ParentId = x.GetElementVal(F.SpaceId) + ";" + x.GetElementVal(F.FolderId),
            };
            // The space id and version are kept again as attributes. The version is also the
            // UpdateToken that GetFileUpdate compares against.
            file.Attributes[SpaceIdKey] = x.GetElementVal(F.SpaceId);
            file.Attributes[VersionKey] = x.GetElementVal(F.Version);
            file.Attributes["CreatedDate"] = x.GetElementVal(F.CreatedDate);
            file.Attributes["UpdateDate"] = x.GetElementVal("UpdateDate");
            // IsPinned holds the server's favorite value as text. AddToFavorites and
            // RemoveFromFavorites overwrite it locally.
            file.Attributes["IsPinned"] = x.GetElementVal(F.IsFavorite);
            return file;
        }

        private SolvaTraFolder ToFolder(XElement x, IEnumerable<XElement> all)
        {
            // The UniqueId is built from the folder's space element and its Id: folder 42 in space
            // 7 becomes '7;42'. A folder with an empty ParentId is the space's root.
            string spaceId = x.GetElementVal(VelnoDorHelper.FolderFields.SpaceId), id = x.GetElementVal("Id");
            var folder = new SolvaTraFolder(this)
            {
                UniqueId = spaceId + ";" + id,
                WorkspaceId = spaceId,
                Name = x.GetElementVal("Name"),
                IsRoot = string.IsNullOrEmpty(x.GetElementVal("ParentId")),
            };
            // With the full list, the children are the folders whose ParentId equals this folder's
            // plain id, mapped recursively so the whole subtree is filled in. Single-folder reads
            // and new folders pass null and get no children.
            if (all != null)
                folder.Folders = all.Where(o => o.GetElementVal("ParentId") == id).Select(o => ToFolder(o, all)).ToList();
            return folder;
        }

        private SolvaTraContact ToContact(XElement user)
        {
            // Each contact is built from its user element together with the request handler.
            return new VelnoDorContact(requestHandler, user);
        }

        private static string FolderId(SolvaTraFolder folder)
        {
            // Returns everything after the first ';', so '7;42' gives '42'. An id without ';'
            // comes back whole, because IndexOf's -1 plus 1 is 0.
            return folder.UniqueId.Substring(folder.UniqueId.IndexOf(';') + 1);
        }

        private static string MimeType(string fileName)
        {
            // Derives the MIME type from the file name's extension using System.Web's mapping
            // table.
            return System.Web.MimeMapping.GetMimeMapping(fileName);
        }

        #endregion

        #region Workspaces, folders, files

        public List<SolvaTraWorkspace> GetWorkspaceList()
        {
            // One workspace per space element, carrying only its Id and Name.
            return requestHandler.GetSpaces().Select(s => new SolvaTraWorkspace(this) { UniqueId = s.GetElementVal("Id"), Name = s.GetElementVal("Name") }).ToList();
        }

        public List<SolvaTraFolder> GetFoldersList()
        {
            // Makes one folder request per space, in the order the spaces are listed.
            return GetWorkspaceList().SelectMany(GetFoldersList).ToList();
        }

        /// <summary>
        /// The top folders of the space (children of its root folder), each with its sub-folders.
        /// </summary>
        public List<SolvaTraFolder> GetFoldersList(SolvaTraWorkspace workspace)
        {
            // The space's folders arrive as one flat list. The root is the first folder without a
            // ParentId, and First throws if there is none.
            var all = requestHandler.GetFolders(workspace.UniqueId).ToList();
            var root = all.First(o => string.IsNullOrEmpty(o.GetElementVal("ParentId")));
            // The root itself is not returned, only the folders directly below it.
            return ToFolder(root, all).Folders;
        }

        public SolvaTraFolder GetFolderMetadata(string folderId)
        {
            // Requires the 'spaceId;folderId' form: '7;42' reads folder 42 of space 7, and an id
            // without ';' throws when ids[1] is read.
            string[] ids = folderId.Split(';');
            return ToFolder(requestHandler.GetFolder(ids[1], ids[0]), null);
        }

        /// <summary>
        /// The files of a folder; with no folder, the user's favorites.
        /// </summary>
        public List<SolvaTraFileMetadata> GetFilesList(SolvaTraFolder folder)
        {
            // A null folder means the favorites; VelnoDorFavoritesNode relies on this.
            if (folder == null)
                return requestHandler.GetFavorites().Elements("file").Select(ToFile).ToList();
            var files = requestHandler.GetFiles(FolderId(folder), folder.GetSpaceId());
            // A null reply from the handler becomes an empty list.
            return files == null ? new List<SolvaTraFileMetadata>() : files.Select(ToFile).ToList();
        }

        public List<SolvaTraFileMetadata> GetRecentFiles()
        {
            return requestHandler.GetLastViewed().Elements("file").Select(ToFile).ToList();
        }

        public SolvaTraFolder CreateFolder(string folderName, SolvaTraFolder parentFolder)
        {
            // The new folder is mapped without children.
            return ToFolder(requestHandler.CreateFolder(parentFolder.GetSpaceId(), FolderId(parentFolder), folderName), null);
        }

        public SolvaTraFolder CreateFolder(string folderName, SolvaTraWorkspace workspace)
        {
            // Creating a folder at the top of a space needs the root folder's id, so the space's
            // whole folder list is read first.
            var root = requestHandler.GetFolders(workspace.UniqueId).First(o => string.IsNullOrEmpty(o.GetElementVal("ParentId")));
            return ToFolder(requestHandler.CreateFolder(workspace.UniqueId, root.GetElementVal("Id"), folderName), null);
        }

        public SolvaTraWorkspace CreateWorkspace(string workspaceName)
        {
            throw new NotSupportedException("VelnoDor workspaces are created on the VelnoDor site.");
        }

        public void DeleteFolder(SolvaTraFolder folder)
        {
            requestHandler.DeleteFolder(FolderId(folder), folder.GetSpaceId());
        }

        public void MoveFolder(SolvaTraFolder sourceFolder, SolvaTraFolder parentDestinationFolder)
        {
            // The source and destination may be in different spaces; each side passes its own
            // space id.
            requestHandler.MoveFolder(FolderId(sourceFolder), sourceFolder.GetSpaceId(), FolderId(parentDestinationFolder), parentDestinationFolder.GetSpaceId());
        }

        /// <summary>
        /// fileId is "spaceId;fileId" (as a folder id) or a file's unique id searched in all spaces.
        /// </summary>
        public SolvaTraFileMetadata GetFileMetadata(string fileId)
        {
            // '7;42' reads file 42 of space 7 directly. Any other number of parts, such as a plain
            // id or one with two ';', is taken as a whole id and searched for.
            string[] ids = fileId.Split(';');
            if (ids.Length == 2)
                return ToFile(requestHandler.GetFile(ids[1], ids[0], false));
            // Select is lazy, so the spaces are tried one at a time and the search stops at the
            // first match. A file found in no space gives null.
            return GetWorkspaceList().Select(w => TryGetFile(fileId, w.UniqueId)).FirstOrDefault(f => f != null);
        }

        private SolvaTraFileMetadata TryGetFile(string fileId, string spaceId)
        {
            // Only ApplicationException counts as 'not in this space'; any other error propagates.
            try { return ToFile(requestHandler.GetFile(fileId, spaceId, false)); }
            catch (ApplicationException) { return null; }
        }

        public SolvaTraFile GetFile(SolvaTraFileMetadata fileMetadata)
        {
            // The file is saved under its own name in the directory of a fresh temp path.
            // File.Create replaces any file of that name already there.
            string path = Path.Combine(Path.GetDirectoryName(TempFileHandler.GetTempFilePath("", true)), fileMetadata.Name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                // The stream is closed before the path is handed to the caller.
                requestHandler.DownloadFile(fileMetadata.UniqueId, fileMetadata.GetSpaceId(), stream);
            }
            return new SolvaTraFile(fileMetadata) { LocalFilePath = path };
        }

        /// <summary>
        /// The server's metadata when its version differs from the update token, else null.
        /// </summary>
        public SolvaTraFileMetadata GetFileUpdate(SolvaTraFileMetadata fileMetadata, string updateToken)
        {
            var current = ToFile(requestHandler.GetFile(fileMetadata.UniqueId, fileMetadata.GetSpaceId(), false));
            // Null means up to date. Token '5' against server version '5' gives null, while server
            // version '6' returns the newer metadata.
            return current.GetVersion() == updateToken ? null : current;
        }

        /// <summary>Uploads a new file; a document name without the file's extension gets it.</summary>
        public SolvaTraFileMetadata UploadFile(string fileName, string documentName, SolvaTraFolder folder, bool convert)
        {
            // For example, q.docx uploaded as 'Report' becomes 'Report.docx', while 'Report.DOCX'
            // stays as it is. A file without an extension leaves every name unchanged, because
            // every string ends with ''.
            if (!documentName.EndsWith(Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase))
                documentName += Path.GetExtension(fileName);
            // The document name is sent as the description too, and the whole file is read into
            // memory first.
            var reply = requestHandler.UploadFile(folder.GetSpaceId(), FolderId(folder), documentName, "New", documentName, File.ReadAllBytes(fileName), MimeType(documentName));
            // The folder goes with the new file, so the offline cache can keep it under its folder.
            var file = ToFile(reply);
            file.Parent = folder;
            return file;
        }

        public SolvaTraFileMetadata UpdateFile(SolvaTraFileMetadata fileMetadata, string localFilePath, bool overwrite)
        {
            // Metadata kept by the offline cache or the document's side file lacks the file's
            // folder or space: the server tells them.
            if (string.IsNullOrEmpty(fileMetadata.ParentId) || !fileMetadata.Attributes.ContainsKey(SpaceIdKey))
            {
                // A plain id makes GetFileMetadata search every space.
                SolvaTraFileMetadata current = GetFileMetadata(fileMetadata.UniqueId);
                fileMetadata.ParentId = current.ParentId;
                fileMetadata.Attributes[SpaceIdKey] = current.GetSpaceId();
            }
            // Unless told to overwrite, a newer version on the server refuses the update.
            if (!overwrite && GetFileUpdate(fileMetadata, fileMetadata.UpdateToken) != null)
                throw new SolvaTra.Common.Exceptions.SolvaTraFileUpdateException("A newer version of the file was found on the server");
            // The folder id is the part of ParentId after ';', so '7;42' gives '42', and the file
            // stays in its current folder.
            string folderId = fileMetadata.ParentId.Substring(fileMetadata.ParentId.IndexOf(';') + 1);
            // The description falls back to the file name when it is null.
            var reply = requestHandler.UpdateFile(fileMetadata.UniqueId, fileMetadata.GetSpaceId(), folderId, fileMetadata.Name, "Existing",
                fileMetadata.Description ?? fileMetadata.Name, File.ReadAllBytes(localFilePath), MimeType(fileMetadata.Name));
            // The reply carries the new version, which becomes the next update token.
            return ToFile(reply);
        }

        public void DeleteFile(SolvaTraFileMetadata fileMetadata, bool overwrite)
        {
            // The handler takes the space id before the file id in this call.
            requestHandler.DeleteFile(fileMetadata.GetSpaceId(), fileMetadata.UniqueId);
        }

        public bool RenameFile(SolvaTraFileMetadata fileMetadata, string newName)
        {
            throw new NotSupportedException("VelnoDor files are renamed on the VelnoDor site.");
        }

        public void MoveFile(SolvaTraFileMetadata fileMetadata, SolvaTraFolder sourceFolder, SolvaTraFolder targetFolder)
        {
            // The file's space comes from its own attributes; sourceFolder is not read.
            requestHandler.MoveFile(fileMetadata.UniqueId, fileMetadata.GetSpaceId(), FolderId(targetFolder), targetFolder.GetSpaceId());
        }

        public List<SolvaTraFileMetadata> Search(string query)
        {
            // Searches all spaces in one request.
            return requestHandler.Search(query).Elements("file").Select(ToFile).ToList();
        }

        public List<SolvaTraFileMetadata> Search(string query, SolvaTraWorkspace workspace)
        {
            // The all-space results are filtered here by space attribute, so a search narrowed to
            // one workspace still costs a full search.
            return Search(query).Where(f => f.GetSpaceId() == workspace.UniqueId).ToList();
        }

        #endregion

        #region Locks, editors, users

        public void AddSharedLock(SolvaTraFileMetadata file, int timeoutSeconds)
        {
            requestHandler.AddSharedLock(file.UniqueId, file.GetSpaceId(), timeoutSeconds);
        }

        public void ReleaseSharedLock(SolvaTraFileMetadata file)
        {
            requestHandler.ReleaseSharedLock(file.UniqueId, file.GetSpaceId());
        }

        /// <summary>
        /// The users who hold a shared lock on the file (those who have it open).
        /// </summary>
        public string[] GetEditorIds(SolvaTraFileMetadata file)
        {
            // Distinct lists a user with several locks on the file only once.
            return requestHandler.GetLocks(file.UniqueId, file.GetSpaceId()).Elements("lock").Select(l => l.GetElementVal("UserId")).Distinct().ToArray();
        }

        public SolvaTraContact GetUserDetails(string userId)
        {
            // Makes one server request per call; nothing is cached here.
            return ToContact(requestHandler.GetUserDetails(userId));
        }

        public SolvaTraContact[] GetSubscribers(SolvaTraFileMetadata file)
        {
            return requestHandler.GetSubscribers(file.GetSpaceId(), file.UniqueId).Elements("user").Select(ToContact).ToArray();
        }

        public void SetSubscribers(SolvaTraFileMetadata file, string[] addIds, string[] removeIds)
        {
            // An empty list sends no request, so a side with no changes costs nothing.
            if (addIds.Length > 0)
                requestHandler.AddSubscribers(file.GetSpaceId(), file.UniqueId, addIds);
            if (removeIds.Length > 0)
                requestHandler.RemoveSubscribers(file.GetSpaceId(), file.UniqueId, removeIds);
        }

        /// <summary>
        /// The collaborators added since they were read are subscribed to the file, those removed
        /// unsubscribed; the server tells them, so no mail goes from here.
        /// </summary>
        public SolvaTraFileMetadata UpdateFileMetadata(SolvaTraFileMetadata fileMetadata, SolvaTraMailSettings notificationOptions)
        {
            List<SolvaTraCollaborator> changes = fileMetadata.GetCollaboratorsChangeList();
            // Only Added and Deleted entries are acted on; other statuses are left alone. The same
            // metadata object is returned.
            SetSubscribers(fileMetadata, changes.Where(c => c.Status == DataStatusChange.Added).Select(c => c.Contact.Id).ToArray(),
                changes.Where(c => c.Status == DataStatusChange.Deleted).Select(c => c.Contact.Id).ToArray());
            return fileMetadata;
        }

        public SolvaTraContact[] GetSpaceMembers(string spaceId)
        {
            return requestHandler.GetSpaceMembers(spaceId).Elements("user").Select(ToContact).ToArray();
        }

        public List<SolvaTraCollaborator> GetFileCollaborators(SolvaTraFileMetadata fileMetadata)
        {
            // Every subscriber is reported with Write permission.
            return GetSubscribers(fileMetadata).Select(c => new SolvaTraCollaborator(c, SolvaTraPremissions.Write)).ToList();
        }

        /// <summary>
        /// Opens the user's notification settings page (the profile page) in the browser.
        /// </summary>
        public void OpenSubscriberNotificationSettings(string userId, bool refresh)
        {
            // Only userId is used; the page opened is the user's 'ProfilePageUrl' element.
            ProcessHelper.OpenUrl(requestHandler.GetUserDetails(userId).GetElementVal("ProfilePageUrl"));
        }

        public void AddToFavorites(SolvaTraFileMetadata file)
        {
            // The local flag is set only after the server call returns, so the file's pinned state
            // matches without a reread.
            requestHandler.AddToFavorites(file.UniqueId, file.GetSpaceId());
            file.Attributes["IsPinned"] = bool.TrueString;
        }

        public void RemoveFromFavorites(SolvaTraFileMetadata file)
        {
            requestHandler.RemoveFromFavorites(file.UniqueId, file.GetSpaceId());
            file.Attributes["IsPinned"] = bool.FalseString;
        }

        #endregion

        #region Comments

        public SolvaTraComment[] GetComments(SolvaTraFileMetadata fileMetadata)
        {
            // The file is requested with the third flag set to true, unlike the other reads, and
            // its 'comments' element is mapped.
            return ToComments(requestHandler.GetFile(fileMetadata.UniqueId, fileMetadata.GetSpaceId(), true).Element("comments"));
        }

        /// <summary>
        /// Adds an HTML comment; pin notifies every subscriber. Returns the file's comments.
        /// </summary>
        public SolvaTraComment[] AddComment(SolvaTraFileMetadata file, string htmlComment, bool pin)
        {
            // The reply to adding a comment is mapped as the file's comment list.
            return ToComments(requestHandler.AddComment(file.GetSpaceId(), file.UniqueId, htmlComment, pin, false));
        }

        private SolvaTraComment[] ToComments(XElement comments)
        {
            // A missing comments element gives an empty array. Each comment's date goes through
            // DateTime.Parse and its author through ToContact.
            return comments == null ? new SolvaTraComment[0] : comments.Elements("comment").Select(c => new SolvaTraComment
            {
                Id = c.GetElementVal("Id"),
                Text = c.GetElementVal("Message"),
                Date = DateTime.Parse(c.GetElementVal("Date")),
                User = ToContact(c.Element("user")),
            }).ToArray();
        }

        #endregion

        /// <summary>
        /// This account offers no contact or discussion provider; callers get null.
        /// </summary>
        public ISolvaTraContactProvider GetContactProvider() { return null; }
        public ISolvaTraDiscussionProvider GetDiscussionProvider() { return null; }
    }
}
