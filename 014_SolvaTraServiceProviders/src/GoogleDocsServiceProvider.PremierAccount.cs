/*
 * Sets up an optional web proxy for the documents request factory, uploads local office files to
 * the Google documents feed, and decides whether an account is a Google Apps Premier account by
 * trying to upload a plain text test file into the first folder. The premier answer is stored in
 * the account settings, so the test upload runs only while the stored flag has no value. A true
 * answer turns on CanStoreAnyFileType. The remaining helpers turn an object into arrays of
 * collaborators, root files, shared, starred or sibling files, and return an empty array for
 * anything that is not SolvaTraFileMetadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using IconsManager;
using SolvaTra.Common;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Config;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Config.Account;
using Solvatra.Providers.ServiceProviders.Google.GoogleDocs.Account;
using NLog;
using Google.Documents;
using Google.GData.Documents;
using Google.GData.AccessControl;
using Google.GData.Client;
using System.IO;

namespace SolvaTra.ServiceProviders
{
	public partial class GoogleDocsServiceProvider : AbstractServiceProvider
	{
		/// <summary>
		/// A missing or unparsable UseProxy value, including null, falls into the catch and means
		/// no proxy. Errors while building the proxy, such as a non-numeric port, are only logged,
		/// so the factory keeps whatever proxy it had before.
		/// </summary>
		private void ConfigureRequestFactory()
		{
			string useProxySetting    = null;
			bool useProxy             = false;
			string proxyServerAddress = null;
			string proxyServerPort    = null;
			GDataRequestFactory factory;
			
			logger.Debug("Initializing Google Documents Service Client");
			
			useProxySetting = (string)GetServiceConfigValue(ConfigManager.SettingName.UseProxy);
			logger.Debug("Use proxy setting: " + useProxySetting);
			
			try
			{
				useProxy = bool.Parse(useProxySetting);
			}
			catch
			{
				useProxy = false;
			}
			
			proxyServerAddress = string.Empty;
			proxyServerPort    = string.Empty;
			
			if (useProxy)
			{
				try
				{
					// Get proxy server address.
					proxyServerAddress = (string)GetServiceConfigValue(ConfigManager.SettingName.ProxyServer);
		
					// Get proxy server port.
					proxyServerPort = (string)GetServiceConfigValue(ConfigManager.SettingName.ProxyPort);
	
					// Needs documentsRequest to exist already. A factory of another type fails the
					// cast and ends up in the catch below.
					factory = (GDataRequestFactory)documentsRequest.Service.RequestFactory;
					
					// Set proxy server property in the service.
					WebProxy proxy = new WebProxy(proxyServerAddress, Convert.ToInt32(proxyServerPort));
					// The proxy authenticates with the current user's default credentials and is
					// skipped for local addresses.
					proxy.Credentials = CredentialCache.DefaultCredentials;
					proxy.BypassProxyOnLocal = true;
			
					factory.Proxy = proxy;
					
					logger.Debug("Proxy settings: " + proxy.Address);
				}
				catch (Exception e)
				{
					logger.Debug("An error occurred getting proxy properties: " + proxyServerAddress, ":" + proxyServerPort);
					logger.Debug("Full exception stack: " + e.Message);
				}
			}
			else
				logger.Debug("No proxy server configured");
			
			logger.Debug("Google Documents Service Client initialized");
		}
		
		/// <summary>
		/// The file is opened read-only but shares ReadWrite, so it can be read while another
		/// process still has it open. The stream is closed in the finally block even when the type
		/// is unsupported or Insert fails. The method returns null if Insert does not yield a
		/// DocumentEntry.
		/// </summary>
		private DocumentEntry UploadFile2(string path, string title, bool convert)
		{
			Uri docfeedUri;
			DocumentEntry uploadDoc = null;
			string convertValue;
			string extension;
			string contentType;
			FileInfo info = null;
			
			info = new FileInfo(path);
			
			FileStream file = info.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

			try
			{
				convertValue = "false";
				
				if (convert)
					convertValue = "true";
				
				// The convert flag becomes a query value, for example
				// ".../private/full?convert=false".
				docfeedUri = new Uri(string.Format("{0}?convert={1}", "https://docs.google.com/feeds/default/private/full", convertValue));
				
				if (title == null)
					title = info.Name;
				
				// Lowercases the extension and drops the dot, so "Report.DOCX" gives "docx". A
				// file without an extension has an empty Extension, and Substring throws here
				// before anything is uploaded.
				extension = info.Extension.ToLower().Substring(1);
				contentType = null;
				
				switch (extension)
				{
					case "doc":
						contentType = "application/msword";
						break;
					case "docx":
						contentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
						break;
					case "xls":
						contentType = "application/vnd.ms-excel";
						break;
					case "xlsx":
						contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
						break;
					case "ppt":
						contentType = "application/vnd.ms-powerpoint";
						break;
					case "pps":
						contentType = "application/vnd.ms-powerpoint";
						break;
					case "pptx":
						contentType = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
						break;
				}
				
				// Keep the extension in the title when the file isn't converted.
				if (!convert)
					title = title + "." + extension;
				
				// Only the seven listed extensions map to a content type. Any other extension
				// throws ArgumentException after the title was built, and the finally block still
				// closes the stream.
				if (contentType == null)
					throw new ArgumentException(string.Format("Unsupported file type: {0}", extension));
				
				uploadDoc = documentsRequest.Service.Insert(docfeedUri, file, contentType, title) as DocumentEntry;
			}
			finally
			{
				file.Close();
			}
			
			return uploadDoc;
		}
		
		/// <summary>
		/// Returns false without saving anything when no matching account exists or when the check
		/// throws. In those cases a later call will try the test upload again.
		/// </summary>
		private bool LoadPremierAccountFlag()
		{
			// Try to get the account from the config manager. 
			AccountSettings accountSettings = AccountsConfigManager.GetAccounts().FirstOrDefault(IsSameAccount);
			
			GoogleDocsAccountSettings googleDocsAccountSettings = null;
			
			if (accountSettings == null)
			{
				logger.Debug("Can't find a account for {0}, premier account type could be checked.", credentials.UserName);
				
				// Can't check GoogleAppsPremierAccount val for now.
				return false;
			}
			
			googleDocsAccountSettings = new GoogleDocsAccountSettings(accountSettings);
			
			// Check if the premier account flag was already set for this account.
			if (!googleDocsAccountSettings.IsGoogleAppsPremierAccount.HasValue)
			{
				try
				{
					// Check if the account is a Google Premier Account
					if (TryUploadFolderFile())
						googleDocsAccountSettings.IsGoogleAppsPremierAccount = true;
					else
						googleDocsAccountSettings.IsGoogleAppsPremierAccount = false;
					
					logger.Info("Saving Google Premier Account properties for {0}", googleDocsAccountSettings.Username);
					// Persists the flag, so later calls read the stored value instead of uploading
					// again.
					googleDocsAccountSettings.Save();
				}
				catch (Exception e)
				{
					logger.Error("An error occurred trying to check if the account is a Google Premier account type", e);
					return false;
				}
			}
			
			// The flag has a value here either from earlier settings or from the branch above.
			if (googleDocsAccountSettings.IsGoogleAppsPremierAccount.Value)
				Capabilities.CanStoreAnyFileType = true;
			
			return googleDocsAccountSettings.IsGoogleAppsPremierAccount.Value;
		}
		
		/// <summary>
		/// Throws InvalidOperationException, outside its own try, when there are no folders.
		/// LoadPremierAccountFlag catches that and returns false. Any failure during the upload
		/// itself returns false instead.
		/// </summary>
		private bool TryUploadFolderFile()
		{
			List<SolvaTraFolder> folders = null;
			SolvaTraFolder cfgFolder = null;
			
			TempFileHandler tempFileHandler = null;
			
			SolvaTraFileMetadata checkFile = null;
			
			folders = GetFoldersList();
			
			// Try to get the first configured folder.
			cfgFolder = folders.FirstOrDefault();
			
			if (cfgFolder == null)
			{
				logger.Debug("Can't find any folders in root for {0}", credentials.UserName);
				throw new InvalidOperationException("Can't find any folders in root.");
			}
			
			checkFile = null;
			
			try
			{
				// The temp file is disposed right after the upload attempt. The remote copy is
				// removed separately in the outer finally.
				tempFileHandler = TempFileHandlerFactory.GetTempFileHandler(".txt");
				
				try
				{					
					SolvaTra.Common.PrivateConstantsHolder.AppendPreamble(tempFileHandler.FilePath, "Test");
					
					logger.Debug("Uploading test file for {0}: {1}", credentials.UserName, tempFileHandler.FilePath);
					
					// A GUID name keeps the test upload from clashing with existing files, and
					// convert is false so the text file is stored as-is.
					checkFile = UploadFile(tempFileHandler.FilePath, Guid.NewGuid().ToString(), cfgFolder, false);
				}
				finally
				{
					if (tempFileHandler != null)
						tempFileHandler.Dispose();
				}
				
				logger.Info("File uploaded succesfully, Google Apps Premier account");
				return true;
			}
			catch (Exception e)
			{
				logger.ErrorException("Can't upload test file", e);
				return false;
			}
			finally
			{
				// Deletes the uploaded test file after the return value is decided. This runs on
				// success too, so a successful check leaves nothing behind.
				if (checkFile != null)
					DeleteFile(checkFile, true);
			}
		}

		private SolvaTraFileMetadata ToFileMetadata(DocumentEntry docEntry)
		{
			return ReadDocumentEntry(docEntry);
		}
		
		/// <summary>
		/// Checks that none of the entry's ATOM links is a shared folder link.
		/// </summary>
		/// <param name="entry">The entry.</param>
		private static bool HasOnlyValidLinks(AtomEntry entry)
		{
			// An entry with no links passes, because All is true for an empty sequence.
			return entry.Links.All(link => link.Rel != "http://schemas.google.com/docs/2007#shared-folder");
		}

		private void ApplyMetadataUpdate(ISolvaTraObject file)
		{
			((SolvaTraFileMetadata)file).UpdateMetadata(this);
		}
		
		private static ISolvaTraObject[] GetCollaborators(ISolvaTraObject file)
		{
			if (file is SolvaTraFileMetadata)
				return ((SolvaTraFileMetadata)file).Collaborators.ToArray();
			else
				return new SolvaTraCollaborator[0];
		}
		
		/// <summary>
		/// The argument only selects between the two branches. Any SolvaTraFileMetadata yields the
		/// root folder's files.
		/// </summary>
		private ISolvaTraObject[] GetSubItems(ISolvaTraObject file)
		{
			if (file is SolvaTraFileMetadata)
				return GetFilesInFolder("root").ToArray();
			else
				return new SolvaTraFileMetadata[0];
		}
		
		private ISolvaTraObject[] GetSharedFiles(ISolvaTraObject file)
		{
			if (file is SolvaTraFileMetadata)
				return GetSharedDocuments().ToArray();
			else
				return new SolvaTraFileMetadata[0];
		}
		
		private ISolvaTraObject[] GetStarredFiles(ISolvaTraObject file)
		{
			if (file is SolvaTraFileMetadata)
				return GetStaredDocuments().ToArray();
			else
				return new SolvaTraFileMetadata[0];
		}
		
		/// <summary>
		/// Only entries whose IsInFolder attribute is non-null get results. Every other input gives
		/// an empty array.
		/// </summary>
		private ISolvaTraObject[] GetChildFiles(ISolvaTraObject list)
		{
			if (list is SolvaTraFileMetadata)
			{
				SolvaTraFileMetadata reference = (SolvaTraFileMetadata)list;
				
				if (reference.Attributes["IsInFolder"] != null)
				{
					List<SolvaTraFileMetadata> t_list = GetFilesInFolder(reference.Attributes["FolderId"].ToString());
					// Lists the folder named by FolderId and drops entries whose name equals the
					// reference's. This removes the item itself and also any other file with the
					// same name.
					return t_list.Where(solvaTraFileMetadata => solvaTraFileMetadata.Name != reference.Name).ToArray();
				}
			}
			
			return new SolvaTraFileMetadata[0];
		}
	}
}
