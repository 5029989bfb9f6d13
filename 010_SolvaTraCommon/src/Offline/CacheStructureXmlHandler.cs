#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

#endregion

namespace SolvaTra.Common.Offline
{
    public class CacheStructureXmlHandler
    {
        #region private const string members

        private const string DEFAULTWORKSPACE = "DefaultWorkspace";
        private const string CACHEROOT = "CacheRoot";
        private const string CACHEFILELOCATIONROOT = "CacheFilesRoot";
        private const string WORKSPACE = "Workspace";
        private const string PROVIDER = "Provider";
        private const string FOLDER = "Folder";
        private const string FILE = "File";
        private const string ID = "Id";
        private const string NAME = "Name";
        private const string UPDATETOKEN = "UpdateToken";
        private const string URI = "Uri";
        private const string OFFLINEURI = "OfflineUri";
        private const string BASELINEURI = "BaselineUri";
        private const string FILETYPE = "FileType";
        private const string ISPERMANENT = "IsPermanent";
        private const string ISEDITED = "IsEdited";
        private const string ISCONVERTED = "IsConverted";
        private const string LASTACCESSED = "LastAccessed";
        private const string PROVIDERID = "ProviderId";
        private const string OFFLINEID = "OfflineId";
        private const string NULL = "NULL";

        private readonly string PathToCacheStructureMapFile;
        private readonly string PathToCacheStructureMapFileForFileMap;
        private readonly string PathToCacheStructureWorkspaceMapFile;

        #endregion

        #region public methods

        public CacheStructureXmlHandler(string cacheFolder)
        {
            if (!Directory.Exists(CommonUtilities.AppDataPath))
            {
                Directory.CreateDirectory(CommonUtilities.AppDataPath);
            }

            if (!Directory.Exists(cacheFolder))
            {
                Directory.CreateDirectory(cacheFolder);
            }

            PathToCacheStructureWorkspaceMapFile = cacheFolder;

            if (!Directory.Exists(PathToCacheStructureWorkspaceMapFile))
            {
                Directory.CreateDirectory(PathToCacheStructureWorkspaceMapFile);
            }

            PathToCacheStructureMapFile = Path.Combine(PathToCacheStructureWorkspaceMapFile, "CacheStructureMap.xml");
            PathToCacheStructureMapFileForFileMap = Path.Combine(PathToCacheStructureWorkspaceMapFile,
                                                                 "CacheStructureMapForFileMap.xml");
        }

        #region methods called from FavoritesSynchronizer

        /// <summary>
        /// Merge the folder structure based on the folders list passed
        /// </summary>
        /// <param name="folders">new list of folders which have to replace the old structure</param>
        /// <param name="providerId">Provider ID of the current provider folder structure is updated</param>
        /// <param name="uniqueId">unique id of a specific Workspace/folder that has to be updated</param>
        /// <param name="isWorkSpace">true --> if specific Workspace has to be updated/false --> specific folder has to be updated</param>
        public void MergeFolderStructure(List<SolvaTraFolder> folders, string providerId, string uniqueId,
                                         bool isWorkSpace = true)
        {
            var doc = LoadCacheFolderStructureXml();
            var providerElement = FindProviderElement(doc.Element(CACHEROOT), providerId);

            if (!string.IsNullOrEmpty(uniqueId))
            {
                if (isWorkSpace)
                {
                    providerElement = FindWorkspaceElement(providerElement, uniqueId);
                }
                else
                {
                    providerElement = FindFolderElement(providerElement, uniqueId);
                }
            }

            AddOrUpdateFolders(providerElement, folders, true);
            SaveCacheFolderStructureXmlToFile(doc);
        }

        /// <summary>
        /// Merge the workspace structure
        /// </summary>
        /// <param name="workspaces">workspaces</param>
        /// <param name="providerId">provider Id</param>
        public void MergeWorkspaceStructure(List<SolvaTraWorkspace> workspaces, string providerId)
        {
            var doc = LoadCacheFolderStructureXml();
            var documentCommonRoot = doc.Element(CACHEROOT);

            var providerElement = FindProviderElement(documentCommonRoot, providerId);
            AddOrUpdateWorkspaces(providerElement, workspaces);
            SaveCacheFolderStructureXmlToFile(doc);
        }
        #endregion

        #region methods called from OfflineSynchronizer

        /// <summary>
        /// Get flagged files from the file structure
        /// </summary>
        /// <returns>List of file ids from the flagged files from the file structure</returns>
        public List<string> GetFlaggedFiles()
        {
            var list = new List<string>();
            var doc = LoadCacheFileStructureXml();
            var root = doc.Element(CACHEFILELOCATIONROOT);
            if (root != null)
            {
                var fileElements = root.Elements(FILE);
                if (fileElements != null)
                {
                    foreach (var fileEle in fileElements)
                    {
                        var id = GetAttributeValue(OFFLINEID, fileEle);
                        var attrVal = GetAttributeValue(ISEDITED, fileEle);

                        var isPermanent = attrVal.ToLower() == "true";
                        if (isPermanent)
                        {
                            list.Add(id);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Flag file as dirty or non-dirty
        /// </summary>
        /// <param name="id">offline id of the file</param>
        /// <param name="isDirty">a value - indicates whether the file is to be flagged as dirty/non-dirty</param>
        public void FlagFile(string id, bool isDirty)
        {
            MarkFile(id, ISEDITED, isDirty);
        }

        /// <summary>
        /// Mark the file as permanent or non-permanent based on the value of parameter
        /// </summary>
        /// <param name="id">offline id of the file</param>
        /// <param name="isPermanent">false - if user wants to revert the flag of the file</param>
        public void MarkFilePermanent(string id, bool isPermanent)
        {
            MarkFile(id, ISPERMANENT, isPermanent);
        }

        /// <summary>
        /// Determine whether a file is flagged as edited
        /// </summary>
        /// <param name="id">The file id</param>
        /// <returns>True if it is flagged</returns>
        public bool IsFileFlagged(string id)
        {
            var isFlagged = GetAttributeValueByOfflineId(id, ISEDITED);
            if (!String.IsNullOrEmpty(isFlagged))
            {
                if (isFlagged.ToLower() == "true")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine whether a file is already made permanent by the user
        /// </summary>
        /// <param name="id">The file id</param>
        /// <returns>True if it is marked as permanent</returns>
        public bool IsFileMarkedAsPermanent(string id)
        {
            var isMarkedAsPermanent = GetAttributeValueByOfflineId(id, ISPERMANENT);
            if (!String.IsNullOrEmpty(isMarkedAsPermanent))
            {
                if (isMarkedAsPermanent.ToLower() == "true")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the baseline path
        /// </summary>
        /// <param name="offlineId">offline id</param>
        /// <param name="baselinePath">baseline path</param>
        public void SetBaseLine(string offlineId, string baselinePath)
        {
            MarkFile(offlineId, BASELINEURI, baselinePath);
        }

        /// <summary>
        /// Gets the baseline path
        /// </summary>
        /// <param name="offlineId">offline id</param>
        /// <returns>The baselinepath</returns>
        public string GetBaseLine(string offlineId)
        {
            return GetAttributeValueByOfflineId(offlineId, BASELINEURI);
        }

        /// <summary>
        /// Store a file object in the structure
        /// </summary>
        /// <param name="solvaTraFileMetadata">The solvaTraFileMetadata metadata</param>
        public void StoreFile(SolvaTraFileMetadata solvaTraFileMetadata)
        {
            var doc = LoadCacheFolderStructureXml();
            var documentCommonRoot = doc.Element(SolvaTraConstants.CACHEFOLDERSTRUCTUREROOT);

            var providerElement = FindProviderElement(documentCommonRoot, solvaTraFileMetadata.Provider.UniqueId);
            var parent = GetParentFolder(providerElement, solvaTraFileMetadata.Provider.UniqueId,
                                                                               solvaTraFileMetadata.UniqueIdWithProviderId);
            if (parent == null && solvaTraFileMetadata.ParentId != null && solvaTraFileMetadata.Parent == null)
            {
                var folderElement = FindFirstFolderByQuery(providerElement, e => GetAttributeValue(ID, e) == solvaTraFileMetadata.ParentId);

                if (folderElement != null)
                {
                    solvaTraFileMetadata.Parent = GetSolvaTraFolderFromXmlElement(folderElement, solvaTraFileMetadata.Provider.UniqueId);
                }
                else
                {
                    LoggerManager.Logger.Error
                        ("Failed to look up the parent in the cache structure. Parent unique id: {0}; File unique id: {1}",
                         solvaTraFileMetadata.ParentId, solvaTraFileMetadata.UniqueId);
                    return;
                }
            }

            if (solvaTraFileMetadata.Parent == null)
            {
                solvaTraFileMetadata.Parent = parent;
            }

            if (string.IsNullOrEmpty(solvaTraFileMetadata.ParentId))
            {
                solvaTraFileMetadata.ParentId = solvaTraFileMetadata.Parent.UniqueId;
            }

            var foldersElements = GetFoldersElement(providerElement, solvaTraFileMetadata.ParentId);

            if (foldersElements == null || foldersElements.Count == 0)
            {
                List<SolvaTraFolder> solvaTraFolders = new List<SolvaTraFolder> {solvaTraFileMetadata.Parent};
                AddOrUpdateFolders(providerElement, solvaTraFolders, false);
                foldersElements = GetFoldersElement(providerElement, solvaTraFileMetadata.ParentId);
            }

            CreateOrUpdateFileElement(foldersElements, solvaTraFileMetadata);
            SaveCacheFolderStructureXmlToFile(doc);
            //Second set of steps here
            UpdateFileMapElement(solvaTraFileMetadata);
        }

        #endregion

        #region methods called from FileSystemManager and FavoritesSynchronizer

        /// <summary>
        /// Get workspace structure for provided document library
        /// </summary>
        /// <param name="providerId">Provider Id</param>
        /// <returns>List of workspaces representing the workspace structure in the cache</returns>
        public List<SolvaTraWorkspace> GetWorkspaceStructure(string providerId)
        {
            var doc = LoadCacheFolderStructureXml();
            var providerElement = FindProviderElement(doc.Element(CACHEROOT), providerId);
            var workspaceElements = providerElement.Elements();
            var workspaces = new List<SolvaTraWorkspace>();

            foreach (var workspaceElement in workspaceElements)
            {
                if (workspaceElement.Name == WORKSPACE)
                {
                    var children = GetWorkspaceStructure(workspaceElement, providerId);
                    var workspace = GetSolvaTraWorkspaceFromXmlElement(workspaceElement, providerId);
                    workspace.Children = new List<SolvaTraWorkspace>(children);
                    workspaces.Add(workspace);
                }
            }
            return workspaces;
        }

        /// <summary>
        /// Get folder structure for provided document library
        /// </summary>
        /// <param name="providerId">Provider Id</param>
        /// <param name="workspaceId">Workspace Id</param>
        /// <returns>
        /// The list of folders representing the structure
        /// </returns>
        public List<SolvaTraFolder> GetFolderStructure(string providerId, string workspaceId)
        {
            var doc = LoadCacheFolderStructureXml();
            var providerElement = FindProviderElement(doc.Element(SolvaTraConstants.CACHEFOLDERSTRUCTUREROOT),
                                                      providerId);

            if (!string.IsNullOrEmpty(workspaceId))
            {
                providerElement = FindWorkspaceElement(providerElement, workspaceId);
            }

            return GetFolders(providerElement, providerId);
        }

        /// <summary>
        /// Get file ids of the immediate files under a given folder 
        /// </summary>
        /// <param name="folder">folder</param>
        /// <param name="providerId">Provider Id</param>
        /// <returns>List of ids of the immediate files under the folder</returns>
        public List<string> GetFilesFromFolderStructure(SolvaTraFolder folder, string providerId)
        {
            var doc = LoadCacheFolderStructureXml();
            var providerElement = FindProviderElement(doc.Element(CACHEROOT), providerId);
            return FindAllFilesUnderFolder(folder.UniqueId, providerElement);
        }

        /// <summary>
        /// Get the ids and last access times of all files in the cache that are neither edited nor permanent
        /// </summary>
        /// <returns>File ids with their last access time</returns>
        public Dictionary<string, DateTime> GetAllNotPermanentFilesAndLastAccessed()
        {
            Dictionary<string, DateTime> files = new Dictionary<string, DateTime>();
            var doc = LoadCacheFileStructureXml();
            var rootElement = doc.Element(CACHEFILELOCATIONROOT);
            if (rootElement != null)
            {
                var elements = rootElement.Elements(FILE);
                if (elements != null)
                {
                    foreach (var item in elements)
                    {
                        var isEdited = GetAttributeValue(ISEDITED, item);
                        var isPermanent = GetAttributeValue(ISPERMANENT, item);

                        if (isEdited != null && isPermanent != null &&
                            isEdited.ToLower() == SolvaTraConstants.FALSESTRING
                            && isPermanent.ToLower() == SolvaTraConstants.FALSESTRING)
                        {
                            var fileId = GetAttributeValue(OFFLINEID, item);
                            var lastAccessTime = GetAttributeValue(LASTACCESSED, item);
                            if (fileId != null && lastAccessTime != null)
                            {
                                DateTime lastAccessed = DateTime.FromFileTime(long.Parse(lastAccessTime));
                                files.Add(fileId, lastAccessed);
                            }
                        }
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Remove all folders from cache matching specific provider
        /// </summary>
        /// <param name="providerId"></param>
        public void RemoveAllFoldersFromFolderStructureByProviderId(string providerId)
        {
            var doc = LoadCacheFolderStructureXml();
            var providerToBeRemoved = FindProviderElement(doc.Element(SolvaTraConstants.CACHEFOLDERSTRUCTUREROOT),
                                                          providerId);
            providerToBeRemoved.Remove();
            SaveCacheFolderStructureXmlToFile(doc);
        }

        /// <summary>
        /// Remove all files from cache matching specific provider
        /// </summary>
        /// <param name="providerId"></param>
        public void RemoveAllFilesFromFolderStructureByProviderId(string providerId)
        {
            var doc = LoadCacheFolderStructureXml();

            var providerToBeRemoved = FindProviderElement(doc.Element(SolvaTraConstants.CACHEFOLDERSTRUCTUREROOT),
                                                          providerId);
            providerToBeRemoved.Remove();
            SaveCacheFolderStructureXmlToFile(doc);
        }
        /// <summary>
        /// Get files from the file structure
        /// </summary>
        /// <param name="providerId">Provider Id</param>
        /// <returns>List of file ids representing the files present in the file structure</returns>
        public List<string> GetFilesByProvider(string providerId)
        {
            return GetFilesByQuery(e => GetAttributeValue(PROVIDERID, e) == providerId);
        }

        /// <summary>
        /// Remove the file from file structure
        /// This will remove the file from both the file and folder structures
        /// </summary>
        /// <param name="providerId">Provider Id</param>
        /// <param name="id">offline id of the file that should be removed</param>
        /// <returns>Offline URI</returns>
        public string RemoveFile(string providerId, string id)
        {
            var uri = GetAttributeValueByOfflineId(id, OFFLINEURI);

            //Remove file from folder structure
            RemoveFileEntryFromFolderStructure(providerId, id);

            //Remove file from file map structure
            RemoveFileEntryFromFileStructure(id);

            return uri;
        }

        /// <summary>
        /// To identify if a cached file of the provider's application is under the given folder or workspace
        /// </summary>
        /// <param name="id"></param>
        /// <param name="providerId"></param>
        /// <returns></returns>
        public bool IsFileUnderObject(string id, string providerId)
        {
            var doc = LoadCacheFolderStructureXml();

            var documentCommonRoot = doc.Element(SolvaTraConstants.CACHEFOLDERSTRUCTUREROOT);
            var descendants = documentCommonRoot.Descendants();

            foreach (var element in descendants)
            {
                if (element.Name != SolvaTraConstants.CACHEFOLDERSTRUCTUREROOT)
                {
                    var elementId = (string)element.Attribute(ID);
                    if (id == elementId)
                        return IsFileElementUnderProvider(element, providerId);
                }
            }
            return false;
        }

        /// <summary>
        /// Get list of file Ids based on the query passed 
        /// </summary>
        /// <param name="query">query which is applied with different parameters</param>
        /// <returns>List of file Ids</returns>
        public List<string> GetFilesByQuery(Func<XElement, bool> query)
        {
            var list = new List<string>();
            var doc = LoadCacheFileStructureXml();
            var root = doc.Element(CACHEFILELOCATIONROOT);
            if (root != null)
            {
                var fileElements = root.Elements(FILE);
                if (fileElements != null)
                {
                    foreach (var fileEle in fileElements)
                    {
                        var id = GetAttributeValue(OFFLINEID, fileEle);

                        if (query(fileEle))
                        {
                            list.Add(id);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Get the SolvaTraFileMetadataobject based on the offline id provided
        /// </summary>
        /// <param name="offlineId">offline Id</param>
        /// <returns>SolvaTraFileMetadata object if it is there in the file structure otherwise it returns NULL</returns>
        public SolvaTraFileMetadata GetFileFromFileStructure(string offlineId)
        {
            var doc = LoadCacheFileStructureXml();
            var root = doc.Element(CACHEFILELOCATIONROOT);
            if (root != null)
            {
                var fileElements = root.Elements(FILE);
                if (fileElements != null)
                {
                    foreach (var fileEle in fileElements)
                    {
                        var id = GetAttributeValue(OFFLINEID, fileEle);
                        if (id == offlineId)
                        {
                            var providerId = GetAttributeValue(PROVIDERID, fileEle);
                            ISolvaTraServiceProvider solvaTraServiceProvider =
                                ServiceProviderFactory.GetProviderInstance(providerId);

                            if (solvaTraServiceProvider != null)
                            {
                                SolvaTraFileMetadata file =
                                    solvaTraServiceProvider.OfflineObjectsFactory.CreateFileMetadata(
                                        solvaTraServiceProvider);

                                file.UniqueId = GetAttributeValue(ID, fileEle);
                                file.Name = GetAttributeValue(NAME, fileEle);
                                file.UpdateToken = GetAttributeValue(UPDATETOKEN, fileEle);
                                file.Uri = GetAttributeValue(URI, fileEle);
                                file.OfflineUri = GetAttributeValue(OFFLINEURI, fileEle);
                                // Should skip deserialization of BaselineUri
                                file.FileType = (OfficeFileType) Enum.Parse(typeof (OfficeFileType),
                                                                            GetAttributeValue(FILETYPE, fileEle));
                                file.UpdatedTime =
                                    DateTime.FromFileTime(long.Parse(GetAttributeValue(LASTACCESSED, fileEle)));
                                file.IsConverted = bool.Parse(GetAttributeValue(ISCONVERTED, fileEle));
                                file.Attributes = new Hashtable();

                                var attrs = fileEle.Attributes();
                                foreach (var attrEle in attrs)
                                {
                                    if (attrEle.Name != ISCONVERTED && attrEle.Name != ID
                                        && attrEle.Name != NAME && attrEle.Name != FILETYPE
                                        && attrEle.Name != UPDATETOKEN && attrEle.Name != PROVIDERID
                                        && attrEle.Name != LASTACCESSED && attrEle.Name != URI
                                        && attrEle.Name != OFFLINEURI && attrEle.Name != OFFLINEID
                                        && attrEle.Name != BASELINEURI && attrEle.Name != ISPERMANENT
                                        && attrEle.Name != ISEDITED)
                                    {
                                        object value = null;
                                        if (!String.IsNullOrEmpty(attrEle.Value))
                                        {
                                            var trReader = new StringReader(attrEle.Value);
                                            var xDoc = XDocument.Load(trReader);
                                            var xElements = xDoc.Elements();
                                            foreach (var xElement in xElements)
                                            {
                                                var xElementStr = xElement.ToString();
                                                var stringReader = new StringReader(xElementStr);
                                                var serializer1 = new XmlSerializer(typeof (CacheAttributeValueForXmlSerializer));
                                                var obj = (CacheAttributeValueForXmlSerializer) serializer1.Deserialize(stringReader);
                                                value = obj.Value;
                                            }
                                        }
                                        file.Attributes.Add(attrEle.Name.LocalName, value);
                                    }
                                }
                                return file;
                            }
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #endregion

        #region other private methods

        /// <summary>
        /// Get the parent folder of a given file in the cache structure
        /// </summary>
        /// <param name="element">the parent element</param>
        /// <param name="providerId">the provider absolute id</param>
        /// <param name="offlineFileId">the unique id of solvaTraFile</param>
        /// <returns>solvatra folder</returns>
        protected SolvaTraFolder GetParentFolder(XElement element, string providerId, string offlineFileId)
        {
            var attr = element.Attribute(ID);
            string pUniqueId = null;
            if (attr != null)
            {
                pUniqueId = attr.Value;
            }
            var childNodes = element.Elements();

            foreach (XElement childNode in childNodes)
            {
                if (childNode.Name == SolvaTraConstants.FILEREF && pUniqueId != null)
                {
                    var childId = GetAttributeValue(SolvaTraConstants.FI, childNode);

                    if (offlineFileId == childId)
                    {
                        return GetSolvaTraFolderFromXmlElement(element, providerId);
                    }
                    else
                    {
                        continue;
                    }
                }

                var returnedFolder = GetParentFolder(childNode, providerId, offlineFileId);

                if (returnedFolder != null)
                {
                    return returnedFolder;
                }
            }

            return null;
        }
        /// <summary>
        /// Mark the file in file structure
        /// </summary>
        /// <param name="id">The file id</param>
        /// <param name="attrName">apply this attribute</param>
        /// <param name="attrValue">with this value</param>
        private bool MarkFile(string id, string attrName, object attrValue)
        {
            var isMarked = false;
            var file = LoadCacheFileStructureXml();
            var root = file.Element(CACHEFILELOCATIONROOT);
            if (root != null)
            {
                var fileElements = root.Elements(FILE);
                if (fileElements != null)
                {
                    foreach (var ele in fileElements)
                    {
                        var fileId = GetAttributeValue(OFFLINEID, ele);
                        var attrEle = ele.Attribute(attrName);
                        if (fileId == id && attrEle != null)
                        {
                            attrEle.SetValue(attrValue);
                            isMarked = true;
                        }
                    }
                }
            }
            UpdateCacheFileStructureXmlFile(file);
            return isMarked;
        }
        /// <summary>
        /// Given ProviderElement get all the workspaces available in the cache
        /// </summary>
        /// <param name="element">provider element</param>
        /// <param name="providerId">provider Id</param>
        /// <returns>List of workspaces retrieved for the given provider element</returns>
        private List<SolvaTraWorkspace> GetWorkspaceStructure(XElement element, string providerId)
        {
            var workspaceElements = element.Elements();
            var workspaces = new List<SolvaTraWorkspace>();
            foreach (var workspaceElement in workspaceElements)
            {
                if (workspaceElement.Name == WORKSPACE)
                {
                    var children = GetWorkspaceStructure(workspaceElement, providerId);
                    var workspace = GetSolvaTraWorkspaceFromXmlElement(workspaceElement, providerId);
                    workspace.Children = new List<SolvaTraWorkspace>(children);
                    workspaces.Add(workspace);
                }
            }
            return workspaces;
        }

        /// <summary>
        /// Get SolvaTra WorkSpace from the xmlElement
        /// </summary>
        /// <param name="element">xml element</param>
        /// <param name="providerId">provider Id</param>
        /// <returns>
        /// SolvaTraWorkspace
        /// </returns>
        private SolvaTraWorkspace GetSolvaTraWorkspaceFromXmlElement(XElement element, string providerId)
        {
            var id = GetAttributeValue(ID, element);
            var name = GetAttributeValue(NAME, element);

            ISolvaTraServiceProvider solvaTraServiceProvider =
                ServiceProviderFactory.GetProviderInstance(providerId);

            if (solvaTraServiceProvider == null)
            {
                return null;
            }

            var workspace = solvaTraServiceProvider.OfflineObjectsFactory.CreateWorkspace(solvaTraServiceProvider);
            workspace.UniqueId = id;
            workspace.Name = name;
            return workspace;
        }
        /// <summary>
        /// Get the SolvaTra folders based on the XMLElement pointing to a provider
        /// </summary>
        /// <param name="element">provider element</param>
        /// <param name="providerId">provider Id</param>
        /// <returns>List of folders based on cache structure</returns>
        private List<SolvaTraFolder> GetFolders(XElement element, string providerId)
        {
            var folders = element.Elements();
            var sfFolders = new List<SolvaTraFolder>();
            foreach (var folder in folders)
            {
                if (folder.Name == FOLDER)
                {
                    var children = GetFolders(folder, providerId);
                    var sfFolder = GetSolvaTraFolderFromXmlElement(folder, providerId);
                    sfFolder.Folders = new List<SolvaTraFolder>(children);
                    sfFolders.Add(sfFolder);
                }
            }

            return sfFolders;
        }

        /// <summary>
        /// Get SolvaTraFolder from the XMLElement
        /// </summary>
        /// <param name="element">XML element</param>
        /// <param name="providerId">provider Id</param>
        /// <returns>SolvaTraFolder</returns>
        private SolvaTraFolder GetSolvaTraFolderFromXmlElement(XElement element, string providerId)
        {
            var id = GetAttributeValue(ID, element);

            ISolvaTraServiceProvider solvaTraServiceProvider =
                ServiceProviderFactory.GetProviderInstance(providerId);

            if (solvaTraServiceProvider == null)
            {
                return null;
            }

            var folder = solvaTraServiceProvider.OfflineObjectsFactory.CreateFolder(solvaTraServiceProvider);
            folder.UniqueId = id;
            folder.Name = GetAttributeValue(NAME, element);

            folder.Attributes = new Hashtable();
            var attrs = element.Attributes();

            foreach (var attrEle in attrs)
            {
                if (attrEle.Name != ID && attrEle.Name != NAME && attrEle.Name != PROVIDERID)
                {
                    object value = null;
                    if (!String.IsNullOrEmpty(attrEle.Value))
                    {
                        var trReader = new StringReader(attrEle.Value);
                        var xDoc = XDocument.Load(trReader);
                        var xElements = xDoc.Elements();
                        foreach (var xElement in xElements)
                        {
                            var xElementStr = xElement.ToString();
                            var stringReader = new StringReader(xElementStr);
                            var serializer1 = new XmlSerializer(typeof (CacheAttributeValueForXmlSerializer));
                            var obj = (CacheAttributeValueForXmlSerializer) serializer1.Deserialize(stringReader);
                            value = obj.Value;
                        }
                    }
                    folder.Attributes.Add(attrEle.Name.LocalName, value);
                }
            }

            var fileIds = GetFilesFromFolderStructure(folder, providerId);

            if (fileIds != null)
            {
                foreach (var fileId in fileIds)
                {
                    folder.Files.Add(GetFileFromFileStructure(fileId));
                }
            }

            return folder;
        }

        /// <summary>
        /// Get a specific XML attribute from a XML element
        /// </summary>
        /// <param name="attrName">XML attribute name</param>
        /// <param name="element">XML element name</param>
        /// <returns>XML attribute value</returns>
        private string GetAttributeValue(string attrName, XElement element)
        {
            var attr = element.Attribute(attrName);
            if (attr == null)
            {
                LoggerManager.Logger.Error("Did NOT find the attribute with the requested name");
                throw new ApplicationException("Did not find attribute");
            }
            return attr.Value;
        }

        /// <summary>
        /// Determines is the element exists under the provider
        /// </summary>
        /// <param name="element">XML element</param>
        /// <param name="providerId">prvider id</param>
        /// <returns>true if the element belongs to the given provider otherwise false</returns>
        private bool IsFileElementUnderProvider(XElement element, string providerId)
        {
            var descendants = element.Descendants();
            foreach (var item in descendants)
            {
                if (item.Name == SolvaTraConstants.FILEREF)
                {
                    var serviceProvider = ServiceProviderFactory.GetProviderInstance(providerId);
                    var offlineId = GetAttributeValue(SolvaTraConstants.FI, item);
                    var fileMeta = GetFileFromFileStructure(offlineId);
                    var list = SolvaTraObjectHelper.GetFileTypesForApplication(serviceProvider.CurrentApplication);
                    if (fileMeta != null && list.Contains(
                        SolvaTraObjectHelper.GetTypeFromExtension(fileMeta.OfflineUri)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Removes the file entry from the folder structure
        /// </summary>
        /// <param name="providerId">Provider Id</param>
        /// <param name="id">offline id of the file to be removed</param>
        private void RemoveFileEntryFromFolderStructure(string providerId, string id)
        {
            var doc = LoadCacheFolderStructureXml();
            var providerElement = FindProviderElement(doc.Element(SolvaTraConstants.CACHEFOLDERSTRUCTUREROOT), providerId);
            RemoveFileEntryFromFolder(providerElement, id);
            SaveCacheFolderStructureXmlToFile(doc);
        }

        private void RemoveFileEntryFromFolder(XElement element, string id)
        {
            var childNodes = element.Elements();

            foreach (XElement childNode in childNodes)
            {
                if (childNode.Name == FOLDER || childNode.Name == SolvaTraConstants.xFOLDER)
                {
                    RemoveFileEntryFromFolder(childNode, id);
                }
                else if (childNode.Name == SolvaTraConstants.FILEREF)
                {
                    var attr = childNode.Attribute(SolvaTraConstants.FI);
                    if (attr != null && attr.Value == id)
                    {
                        childNode.Remove();
                    }
                }
            }
        }
        /// <summary>
        /// Removes the file entry from the file structure
        /// </summary>
        /// <param name="id">offline id of the file to be removed</param>
        private void RemoveFileEntryFromFileStructure(string id)
        {
            var doc = LoadCacheFileStructureXml();
            var root = doc.Element(CACHEFILELOCATIONROOT);
            if (root != null)
            {
                var fileElements = root.Elements(FILE);
                if (fileElements != null)
                {
                    foreach (var fileEle in fileElements)
                    {
                        var fileId = GetAttributeValue(OFFLINEID, fileEle);
                        if (fileId == id)
                        {
                            fileEle.Remove();
                        }
                    }
                }
            }

            UpdateCacheFileStructureXmlFile(doc);
        }

        /// <summary>
        /// Create a dictionary containing foldersElement with list of child file ids
        /// </summary>
        /// <param name="files">dictionary object</param>
        /// <param name="providerId">provider Id</param>
        /// <param name="folderIdRef">unique parent id reference</param>
        private void UpdateFilesDictionary(Dictionary<string, List<string>> files, string providerId, string folderIdRef)
        {
            List<string> folderFiles;
            if (files.ContainsKey(folderIdRef))
            {
                folderFiles = files[folderIdRef];
            }
            else
            {
                folderFiles = new List<string>();
                files.Add(folderIdRef, folderFiles);
            }

            folderFiles.Add(providerId);
        }

        /// <summary>
        /// Find all the files under the folder in the cache
        /// </summary>
        /// <param name="id">folder id</param>
        /// <param name="providerElement">provider element</param>
        /// <returns>list of file ids</returns>
        private List<string> FindAllFilesUnderFolder(string id, XElement providerElement)
        {
            var childNodes = providerElement.Elements();
            foreach (var element in childNodes)
            {
                if (element.Name == FOLDER || element.Name == SolvaTraConstants.xFOLDER)
                {
                    var elementId = GetAttributeValue(SolvaTraConstants.ID, element); // Unique id
                    {
                        if (elementId == id)
                        {
                            return LoadImmediateFileIdsFromFolder(element);
                        }
                        var returnFileIds = FindAllFilesUnderFolder(id, element);
                        if (returnFileIds != null)
                        {
                            return returnFileIds;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Load immediate file ids from the folder element
        /// </summary>
        /// <param name="element">folders element</param>
        /// <returns>List of file ids immediate under a given folder</returns>
        private List<string> LoadImmediateFileIdsFromFolder(XElement element)
        {
            var fileIds = new List<string>();
            var childNodes = element.Elements();
            foreach (var childNode in childNodes)
            {
                if (childNode.Name == SolvaTraConstants.FILEREF)
                {
                    var fileId = GetAttributeValue(SolvaTraConstants.FI, childNode);
                    fileIds.Add(fileId);
                }
            }
            return fileIds;
        }

        /// <summary>
        /// Create or update (if already present) file element in the folder structure
        /// </summary>
        /// <param name="foldersElement">Folder element</param>
        /// <param name="solvaTraFileMetadata">solvatraFileMetadata from cache</param>
        private void CreateOrUpdateFileElement(List<XElement> foldersElement, SolvaTraFileMetadata solvaTraFileMetadata)
        {
            foreach (var folder in foldersElement)
            {
                var containsFile = false;
                var fileElements = folder.Elements(SolvaTraConstants.FILEREF);
                foreach (var fileElement in fileElements)
                {
                    var fileElementId = GetAttributeValue(SolvaTraConstants.FI, fileElement);
                    if (fileElementId == solvaTraFileMetadata.UniqueIdWithProviderId)
                    {
                        containsFile = true;
                    }
                }

                if (!containsFile)
                {
                    folder.Add(CreateFileXmlElement(solvaTraFileMetadata));
                }
            }
        }

        /// <summary>
        /// Update the File map structure with file element
        /// </summary>
        /// <param name="solvaTraFileMetadata">solvatraFileMetadata object</param>
        private void UpdateFileMapElement(SolvaTraFileMetadata solvaTraFileMetadata)
        {
            var doc = LoadCacheFileStructureXml();
            XElement rootElements = doc.Element(CACHEFILELOCATIONROOT);
            if (rootElements != null)
            {
                var files = rootElements.Elements(SolvaTraConstants.CACHEFIELOCATIONELEMENT);
                XElement fileElement = null;
                bool defaultIsConverted = false;
                if (files != null)
                {
                    foreach (var file in files)
                    {
                        var fileId = GetAttributeValue(SolvaTraConstants.OFFLINEID, file);
                        if (fileId == solvaTraFileMetadata.UniqueIdWithProviderId)
                        {
                            fileElement = file;
                            var isConverted = file.Attribute(SolvaTraConstants.ISPERMANENT);
                            if (isConverted != null)
                            {
                                defaultIsConverted = Convert.ToBoolean(isConverted.Value);
                            }
                            CreateOrUpdateFileInFileStructure(file, solvaTraFileMetadata, defaultIsConverted);
                            break;
                        }
                    }
                }

                if (fileElement == null)
                {
                    fileElement = new XElement(SolvaTraConstants.CACHEFIELOCATIONELEMENT);
                    rootElements.Add(fileElement);
                    CreateOrUpdateFileInFileStructure(fileElement, solvaTraFileMetadata, defaultIsConverted);
                }
            }
            UpdateCacheFileStructureXmlFile(doc);
        }

        /// <summary>
        /// Update the given Xml element with the file metadata object pertained in the cache
        /// </summary>
        /// <param name="element">xml element to be updated</param>
        /// <param name="solvaTraFileMetadata">File metadata objects residing in the cache</param>
        /// <param name="isConverted">the permanent mark the existing entry has (false for a new entry)</param>
        private void CreateOrUpdateFileInFileStructure(XElement element, SolvaTraFileMetadata solvaTraFileMetadata,
                                                       bool isConverted)
        {
            AddOrUpdateElementAttribute(element, SolvaTraConstants.ID, solvaTraFileMetadata.UniqueId);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.NAME, solvaTraFileMetadata.Name);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.OFFLINEID,
                                        solvaTraFileMetadata.UniqueIdWithProviderId);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.PROVIDERID,
                                        solvaTraFileMetadata.Provider.UniqueId);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.UPDATETOKEN, solvaTraFileMetadata.UpdateToken);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.URI, solvaTraFileMetadata.Uri);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.OFFLINEURI, solvaTraFileMetadata.OfflineUri);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.BASELINEURI, string.Empty);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.FILETYPE, solvaTraFileMetadata.FileType.ToString());
            AddOrUpdateElementAttribute(element, SolvaTraConstants.ISCONVERTED, solvaTraFileMetadata.IsConverted);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.ISPERMANENT, isConverted);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.ISEDITED, false);
            AddOrUpdateElementAttribute(element, SolvaTraConstants.LASTACCESSED, DateTime.Now.ToFileTime());
            foreach (var key in solvaTraFileMetadata.Attributes.Keys)
            {
                var attrName = key.ToString();
                var attrValue = solvaTraFileMetadata.Attributes[attrName];

                string attrValueString;

                if (attrValue != null && ((attrValue.GetType().IsValueType) || attrValue is string))
                {
                    var builder = new StringBuilder();
                    var sw = new StringWriter(builder);
                    var serializer = new XmlSerializer(typeof (CacheAttributeValueForXmlSerializer));
                    serializer.Serialize
                        (sw, new CacheAttributeValueForXmlSerializer {Value = attrValue});
                    attrValueString = builder.ToString();
                }
                else
                {
                    attrValueString = string.Empty;
                }

                var xmlAttr = element.Attribute(attrName);

                if (xmlAttr == null)
                {
                    LoggerManager.Logger.Warn
                        ("Did not find the attribute with the name {0}. This is expected if the attribute has been added a new version of SolvaTra. First app start up after upgrade??",
                         attrName);
                    xmlAttr = new XAttribute(attrName, attrValueString);
                    element.Add(xmlAttr);
                }
                else
                {
                    xmlAttr.Value = attrValueString;
                }
            }
        }

        /// <summary>
        /// Add or update the element of a given element
        /// </summary>
        /// <param name="element">XElement</param>
        /// <param name="attrName">attribute name</param>
        /// <param name="attrValue">attribute value</param>
        private void AddOrUpdateElementAttribute(XElement element, string attrName, Object attrValue)
        {
            //add or update attribute
            var attribute = element.Attribute(attrName);
            if (attribute != null)
            {
                attribute.Value = attrValue.ToString();
            }
            else
            {
                attribute = new XAttribute(attrName, attrValue);
                element.Add(attribute);
            }
        }

        /// <summary>
        /// Create file element in the XML file
        /// </summary>
        /// <param name="solvaTraFileMetadata">SolvaTraFileMetadata object</param>
        /// <returns>XElement</returns>
        private XElement CreateFileXmlElement(SolvaTraFileMetadata solvaTraFileMetadata)
        {
            var fileEle = new XElement(SolvaTraConstants.FILEREF);
            fileEle.Add(new XAttribute(SolvaTraConstants.FI, solvaTraFileMetadata.UniqueIdWithProviderId));
            return fileEle;
        }

        /// <summary>
        /// Get folders XElement in the folder structure for a given folder id
        /// </summary>
        /// <param name="element">Provider element</param>
        /// <param name="id">folder id</param>
        /// <returns>folder XElement List</returns>
        private List<XElement> GetFoldersElement(XElement element, string id)
        {
            var childNodes = element.Elements();
            var elements = new List<XElement>();
            foreach (var childNode in childNodes)
            {
                var attr = childNode.Attribute(SolvaTraConstants.ID);
                if (attr != null && attr.Value == id)
                {
                    elements.Add(childNode);
                }

                if (childNode.Name == SolvaTraConstants.FOLDER || childNode.Name == SolvaTraConstants.xFOLDER)
                {
                    var children = GetFoldersElement(childNode, id);
                    if (children.Count > 0)
                    {
                        elements.AddRange(children);
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// Add or update (if present) workspaces from the list to the workspace structure
        /// </summary>
        /// <param name="element">Provider element</param>
        /// <param name="workspaces">list of workspaces</param>
        private void AddOrUpdateWorkspaces(XElement element, List<SolvaTraWorkspace> workspaces)
        {
            var childNodes = element.Elements(WORKSPACE);
            var matchFoundIds = new List<string>();
            foreach (var childNode in childNodes.ToList())
            {
                var id = childNode.Attribute(ID);
                if (id != null)
                {
                    var workspaceElementId = id.Value; // Unique id

                    var solvaTraWorkspace =
                        workspaces.Find(workspace => (workspace.UniqueId ?? "") == workspaceElementId);
                    if (solvaTraWorkspace != null)
                    {
                        var nameAttr = childNode.Attribute(NAME);
                        if (nameAttr == null)
                        {
                            LoggerManager.Logger.Warn
                                ("Did not find the name attribute of a workspace. This is expected if the attribute has been added a new version of SolvaTra.");
                            nameAttr = new XAttribute(NAME, solvaTraWorkspace.Name);
                            childNode.Add(nameAttr);
                        }
                        else if (nameAttr.Value != solvaTraWorkspace.Name)
                        {
                            nameAttr.Value = solvaTraWorkspace.Name;
                        }
                        matchFoundIds.Add(solvaTraWorkspace.UniqueId ?? "");
                    }
                    else
                    {
                        childNode.Remove();
                    }
                }
                else
                {
                    LoggerManager.Logger.Warn
                        ("There is a workspace without a GUID in the cache structure. This workspace is being removed.");
                    childNode.Remove();
                }
            }

            var workspacesNotInStructure = workspaces.FindAll(workspace => !matchFoundIds.Contains(workspace.UniqueId ?? ""));

            foreach (var workspace in workspacesNotInStructure)
            {
                var newWorkspaceElement = new XElement(WORKSPACE);
                newWorkspaceElement.Add(new XAttribute(ID, workspace.UniqueId ?? ""));
                newWorkspaceElement.Add(new XAttribute(NAME, workspace.Name));
                element.Add(newWorkspaceElement);
            }

            childNodes = element.Elements(WORKSPACE);
            foreach (var childNode in childNodes)
            {
                var id = childNode.Attribute(ID);
                if (id != null)
                {
                    var workspaceElementId = id.Value; // Unique id
                    var solvaTraWorkspace =
                        workspaces.Find(workspace => (workspace.UniqueId ?? "") == workspaceElementId);
                    if (solvaTraWorkspace != null && solvaTraWorkspace.Children != null && solvaTraWorkspace.Children.Count > 0)
                    {
                        AddOrUpdateWorkspaces(childNode, solvaTraWorkspace.Children);
                    }
                }
                else
                {
                    LoggerManager.Logger.Error
                        ("There is a workspace without a GUID in the cache structure.");
                }
            }
        }

        /// <summary>
        /// Add or update (if present) folders from the list to the folder structure
        /// </summary>
        /// <param name="element">Provider element</param>
        /// <param name="folders">list of folders</param>
        /// <param name="removeEmptyFolders">true to remove folders that are not in the list and contain no files</param>
        private void AddOrUpdateFolders(XElement element, List<SolvaTraFolder> folders, bool removeEmptyFolders)
        {   
            var childNodes = element.Elements(SolvaTraConstants.FOLDER);
            var matchFoundIds = new List<string>();
            foreach (var childNode in childNodes.ToList())
            {
                var id = childNode.Attribute(SolvaTraConstants.ID);
                if (id != null)
                {
                    var folderElementId = id.Value; // Unique id

                    var solvaTraFolder =
                        folders.Find(folder => (folder.UniqueId == null ? "" : folder.UniqueId) == folderElementId);
                    if (solvaTraFolder != null)
                    {
                        AddOrUpdateFolderAttribute(childNode, SolvaTraConstants.NAME, solvaTraFolder.Name);
                        AddOrUpdateFolderAttribute(childNode, SolvaTraConstants.PROVIDERID,
                                                    solvaTraFolder.ServiceProvider.UniqueId);
                        foreach (var key in solvaTraFolder.Attributes.Keys)
                        {
                            var attrName = key.ToString();
                            var attrValue = solvaTraFolder.Attributes[attrName];
                            CreateOrUpdateFolderAttribute(attrName, attrValue, childNode);
                        }
                        matchFoundIds.Add(solvaTraFolder.UniqueId == null ? "" : solvaTraFolder.UniqueId);
                    }
                    else if (removeEmptyFolders)
                    {
                        var files = FindAllFilesUnderFolder(folderElementId, element);

                        if (files == null || files.Count == 0)
                        {
                            childNode.Remove();
                        }
                    }
                }
                else
                {
                    LoggerManager.Logger.Warn
                        ("There is a folder without a GUID in the cache structure. THIS IS NOT GOOD!!! --> This folder is being removed.");
                    childNode.Remove();
                }
            }

            var foldersNotInStructure = folders.FindAll(folder => !matchFoundIds.Contains((folder.UniqueId == null ? "" : folder.UniqueId)));

            foreach (var folder in foldersNotInStructure)
            {
                var newFolderElement = new XElement(SolvaTraConstants.FOLDER);
                newFolderElement.Add(new XAttribute(SolvaTraConstants.ID, folder.UniqueId == null ? "" : folder.UniqueId));
                newFolderElement.Add(new XAttribute(SolvaTraConstants.NAME, folder.Name));
                newFolderElement.Add(new XAttribute(SolvaTraConstants.PROVIDERID, folder.ServiceProvider.UniqueId));

                foreach (var key in folder.Attributes.Keys)
                {
                    var attrName = key.ToString();
                    var attrValue = folder.Attributes[attrName];
                    CreateOrUpdateFolderAttribute(attrName, attrValue, newFolderElement);
                }

                element.Add(newFolderElement);
            }


            childNodes = element.Elements(SolvaTraConstants.xFOLDER);
            foreach (var childNode in childNodes)
            {
                var id = childNode.Attribute(SolvaTraConstants.ID);
                if (id != null)
                {
                    var folderElementId = id.Value; // Unique id
                    var solvaTraFolder =
                        folders.Find(folder => (folder.UniqueId == null ? "" : folder.UniqueId) == folderElementId);
                    if (solvaTraFolder != null && solvaTraFolder.Folders != null && solvaTraFolder.Folders.Count > 0)
                    {
                        AddOrUpdateFolders(childNode, solvaTraFolder.Folders, removeEmptyFolders);
                    }
                }
                else
                {
                    LoggerManager.Logger.Error
                        ("There is a folder without a GUID in the cache structure. THIS IS NOT GOOD!!!");
                }
            }
        }

        private void CreateOrUpdateFolderAttribute(string attrName, object attrValue, XElement childNode)
        {
            string attrValueString;
            if (attrValue != null && ((attrValue.GetType().IsValueType) || attrValue is string))
            {
                var builder = new StringBuilder();
                var sw = new StringWriter(builder);
                var serializer = new XmlSerializer(typeof(CacheAttributeValueForXmlSerializer));
                serializer.Serialize
                    (sw, new CacheAttributeValueForXmlSerializer { Value = attrValue });
                attrValueString = builder.ToString();
            }
            else
            {
                attrValueString = string.Empty;
            }
            var xmlAttr = childNode.Attribute(attrName);

            if (xmlAttr == null)
            {
                LoggerManager.Logger.Warn
                    ("Did not find the attribute with the name {0}. This is expected if the attribute has been added a new version of SolvaTra. First app start up after upgrade??",
                     attrName);
                xmlAttr = new XAttribute(attrName, attrValueString);
                childNode.Add(xmlAttr);
            }
            else
            {
                xmlAttr.Value = attrValueString;
            }

        }
        /// <summary>
        /// Add or update an attribute of the folder element
        /// </summary>
        /// <param name="element">folder element</param>
        /// <param name="name">attribute name</param>
        /// <param name="value">attribute value</param>
        private void AddOrUpdateFolderAttribute(XElement element, string name, string value)
        {
            var folderIdAttr = element.Attribute(name);
            if (folderIdAttr == null)
            {
                LoggerManager.Logger.Warn
                    ("Did not find the attribute with the name {0}. This is expected if the attribute has been added a new version of SolvaTra. First app start up after upgrade??",
                     name);

                folderIdAttr = new XAttribute(name, value);
                element.Add(folderIdAttr);
            }
            else if (folderIdAttr.Value != value)
            {
                folderIdAttr.Value = value;
            }
        }
        /// <summary>
        /// Get a specific attribute in the file structure based on the offline id
        /// </summary>
        /// <param name="offlineId">offline file id</param>
        /// <param name="attrName">attribute name</param>
        /// <returns>attribute value</returns>
        private string GetAttributeValueByOfflineId(string offlineId, string attrName)
        {
            var doc = LoadCacheFileStructureXml();
            var root = doc.Element(CACHEFILELOCATIONROOT);
            if (root != null)
            {
                var fileElements = root.Elements(FILE);
                if (fileElements != null)
                {
                    foreach (var ele in fileElements)
                    {
                        var fileId = GetAttributeValue(OFFLINEID, ele);
                        var attrEle = ele.Attribute(attrName);
                        if (fileId == offlineId && attrEle != null)
                        {
                            return attrEle.Value;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Get an attribute value in the folder structure based on the element id
        /// </summary>
        /// <param name="providerId">provider id whose structure is searched</param>
        /// <param name="id">id of the element in the folder structure</param>
        /// <param name="attr">The attribute whose value needs to be returned</param>
        /// <returns></returns>
        private string GetAttributeValueFromFolderStructure(string providerId, string id, string attr)
        {
            var doc = LoadCacheFolderStructureXml();
            var pelement = FindProviderElement(doc.Element(SolvaTraConstants.CACHEFOLDERSTRUCTUREROOT), providerId);

            if (pelement != null)
            {
                var childElement = FindFirstFolderByQuery(pelement, e => GetAttributeValue(ID, e) == id);
                if (childElement != null)
                {
                    return GetAttributeValue(attr, childElement);
                }
            }
            return null;
        }

        /// <summary>
        /// Find the workspace element in the provider element
        /// </summary>
        private XElement FindWorkspaceElement(XContainer document, string uniqueId)
        {
            return FindElement(document, SolvaTraConstants.WORKSPACE, uniqueId);
        }

        /// <summary>
        /// Find the provider element in the root element
        /// </summary>
        private XElement FindProviderElement(XContainer document, string uniqueId)
        {
            return FindElement(document, SolvaTraConstants.PROVIDER, uniqueId);
        }

        /// <summary>
        /// Find the folder element in the cache structure
        /// </summary>
        private XElement FindFolderElement(XContainer document, string uniqueId)
        {
            return FindElement(document, SolvaTraConstants.FOLDER, uniqueId);
        }

        /// <summary>
        /// Find element based on an element name and specific attribute value
        /// </summary>
        private XElement FindElement(XContainer document, string elementName, string uniqueId)
        {
            var elements = document.Descendants(elementName);
            XElement element = null;
            foreach (var ele in elements)
            {
                var idEle = ele.Attribute(ID);
                if (idEle == null)
                {
                    LoggerManager.Logger.Error("An xml element does not have a GUID. It will be removed");
                    ele.Remove();
                    continue;
                }
                if (idEle.Value == uniqueId)
                {
                    element = ele;
                    break;
                }
            }

            if (element == null)
            {
                LoggerManager.Logger.Error
                    ("The requested element was Not there in the structure. It has been newly added!");
                element = new XElement(elementName);
                element.Add(new XAttribute(ID, uniqueId));
                element.Add(new XAttribute(OFFLINEID, ""));
                document.Add(element);
            }

            return element;
        }

        /// <summary>
        /// Finds the first folder by the query
        /// </summary>
        /// <param name="element">folder element</param>
        /// <param name="query">Whether a folder is found based on this query</param>
        /// <returns>First folder that matches the query</returns>
        private XElement FindFirstFolderByQuery(XElement element, Func<XElement, bool> query)
        {
            var childNodes = element.Elements();
            if (childNodes != null)
            {
                foreach (var childNode in childNodes)
                {
                    if (childNode.Name == SolvaTraConstants.FOLDER || childNode.Name == SolvaTraConstants.xFOLDER)
                    {
                        var result = query(childNode);
                        if (result)
                        {
                            return childNode;
                        }
                        var foundElement = FindFirstFolderByQuery(childNode, query);
                        if (foundElement != null)
                        {
                            return foundElement;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// updates the cache file structure XML file
        /// </summary>
        private void UpdateCacheFileStructureXmlFile(XDocument doc)
        {
            File.WriteAllText(PathToCacheStructureMapFileForFileMap, doc.ToString());
        }

        /// <summary>
        /// Save the cache folder structure XML file
        /// </summary>
        private void SaveCacheFolderStructureXmlToFile(XDocument doc)
        {
            File.WriteAllText(PathToCacheStructureMapFile, doc.ToString());
        }

        /// <summary>
        /// Load the cache file structure XML from file
        /// </summary>
        private XDocument LoadCacheFileStructureXml()
        {
            if (!File.Exists(PathToCacheStructureMapFileForFileMap))
            {
                return CreateDefaultFileStructureMap();
            }
            try
            {
                var doc = XDocument.Load(PathToCacheStructureMapFileForFileMap);
                if (doc != null)
                {
                    return doc;
                }
            }
            catch
            {
                LoggerManager.Logger.Error("There is an error with the file structure map. Creating a new one");
            }
            return CreateDefaultFileStructureMap();
        }

        /// <summary>
        /// Load the cache folder structure XML from file
        /// </summary>
        private XDocument LoadCacheFolderStructureXml()
        {
            if (!File.Exists(PathToCacheStructureMapFile))
            {
                return CreateDefaultFolderStructureMap();
            }
            try
            {
                var doc = XDocument.Load(PathToCacheStructureMapFile);
                if (doc != null)
                {
                    return doc;
                }
            }
            catch
            {
                LoggerManager.Logger.Error("There is an error with the folder structure map. Creating a new one");
            }
            return CreateDefaultFolderStructureMap();
        }

        /// <summary>
        /// Create the default cache file structure
        /// </summary>
        private XDocument CreateDefaultFileStructureMap()
        {
            var doc = new XDocument();
            doc.Add(new XElement(CACHEFILELOCATIONROOT));
            return doc;
        }

        /// <summary>
        /// Create the default cache folder structure
        /// </summary>
        private XDocument CreateDefaultFolderStructureMap()
        {
            var doc = new XDocument();
            doc.Add(new XElement(SolvaTraConstants.CACHEFOLDERSTRUCTUREROOT));
            return doc;
        }

        #endregion

    }
}
