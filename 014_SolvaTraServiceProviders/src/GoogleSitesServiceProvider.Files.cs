/*
 * Implements the file and folder operations of a Google Sites provider: deleting a file or folder,
 * downloading a file into a temporary file, listing the files under a folder, and reading a file's
 * collaborators. Each operation first resolves the item's key, then loops: it logs in, makes the
 * Sites service call, and on an exception asks ShouldRetry whether to log out and try again.
 * Unique IDs are split by SplitUserAndDomain, and the first part is appended to the content feed
 * URL. In these loops, failures that are not retried are logged and swallowed, so callers get no
 * exception and may get null.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using SolvaTra.Common.Objects;
using Google.GData.Client;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;
using Solvatra.Providers.ServiceProviders.Google.Common;
using Google.GData.AccessControl;
namespace SolvaTra.ServiceProviders
{
	public partial class GoogleSitesServiceProvider:AbstractServiceProvider
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void DeleteFile(SolvaTraFileMetadata fileMetadata, bool overwrite)
		{
			LoggerManager.Logger.Debug("Enter DeleteFile");
			ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");
			ArgChecker.AssertArgNotNull(fileMetadata.UniqueId, "fileMetadata.UniqueId");
			LoggerManager.Logger.Debug(string.Concat(new object[] { "Sites DeleteFile. fileId=", fileMetadata.UniqueId, ", overwrite=", overwrite }));
			// Key resolution runs once, before the loop, so it is not retried.
			ResolveFileKey(fileMetadata);
			int retryCount = MaxRetryCount;
			while(true)
			{
				bool shouldRetry = false;
				LoggerManager.Logger.Debug("Retries left " + retryCount);
				string uniqueId = fileMetadata.UniqueId;
				// Login is repeated on every attempt because each retry calls Logout first.
				Login(Credentials);
				try
				{
					string rootFolderId;
					string fileId;
					SplitUserAndDomain (uniqueId,out rootFolderId,out fileId);
					
					// Only the first part of the split ID goes into the delete URI; the second
					// part is not used here.
					Uri fileUri = new Uri(BuildFeedUrl(SitesFeedType.Content) +rootFolderId);
					LoggerManager.Logger.Debug("File uri - " + fileUri.AbsoluteUri);
					
					// The value from ResolveEntryUrl, which also receives the overwrite flag, is
					// passed as the eTag argument of Delete.
					string eTag = ResolveEntryUrl(fileMetadata, overwrite);
					LoggerManager.Logger.Debug("Entry - " + eTag);
					LoggerManager.Logger.Debug("Starting to delete file");
					ServiceHolder.Service.Delete(fileUri, eTag);
					LoggerManager.Logger.Debug("Successfully Deleted file");
				}
				catch(Exception e)
				{
					LoggerManager.Logger.Debug(string.Concat("Sites DeleteFile failed - ", e));
					// ShouldRetry receives the remaining count and decides whether this exception
					// type warrants another attempt.
					shouldRetry = ShouldRetry(e,retryCount);
				}
				// The loop ends on success, because shouldRetry stays false, or when retries run
				// out. For example, with MaxRetryCount 3 and ShouldRetry always true, attempts run
				// at counts 3, 2, 1 and 0, which makes four attempts.
				if (!shouldRetry || retryCount <= 0)
				{
					break;
				}
				LoggerManager.Logger.Debug("Retrying DeleteFile");
				Logout();
				retryCount--;
			}
			
			LoggerManager.Logger.Debug(" Done...");
		}
		
		/// <summary>
		/// Deletes a folder from Google Sites, according to the unique ID
		/// </summary>
		/// <param name="folder">The folder to delete</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void DeleteFolder(SolvaTraFolder folder)
		{
			ArgChecker.AssertArgNotNull(folder, "folder");
			LoggerManager.Logger.Debug("Enter DeleteFolder");
			ResolveFolderKey(folder);
			int retryCount = MaxRetryCount;
			while(true)
			{
				bool shouldRetry = false;
				LoggerManager.Logger.Debug("Retries left " + retryCount);
				Login(Credentials);
				try
				{
					LoggerManager.Logger.Debug("Deleting folder - " + folder.UniqueId);
					// Unlike files, the folder's UniqueId is used directly as an absolute URI. If
					// it is not one, the Uri constructor throws inside the try and goes through
					// ShouldRetry.
					Uri folderUri = new Uri(folder.UniqueId);
					// An eTag of "*" makes the delete unconditional, whatever version of the entry
					// the server holds.
					ServiceHolder.Service.Delete(folderUri, "*");
					LoggerManager.Logger.Debug("Successfully deleted folder");
				}
				catch(Exception e)
				{
					LoggerManager.Logger.Debug(string.Concat("Sites DeleteFolder failed - ", e));
					shouldRetry = ShouldRetry(e, retryCount);
				}
				if (!shouldRetry || retryCount <= 0)
				{
					break;
				}
				LoggerManager.Logger.Debug("Retrying DeleteFolder");
				Logout();
				retryCount--;
			}
			LoggerManager.Logger.Debug("Exit DeleteFolder");
		}
		/// <summary>
		/// Get a file and its content from Google Sites
		/// </summary>
		/// <param name="fileMetadata"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override SolvaTraFile GetFile(SolvaTraFileMetadata fileMetadata)
		{
			LoggerManager.Logger.Debug("Enter GetFile");
			ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");
			ResolveFileKey(fileMetadata);
			LoggerManager.Logger.Debug("Sites GetFile. fileName="+fileMetadata.UniqueId);
			int retryCount = MaxRetryCount;
			SolvaTraFile file = null;
			while(true)
			{
				bool shouldRetry = false;
				LoggerManager.Logger.Debug("Retries left " + retryCount);
				// Resetting the result on each attempt means a failed final attempt returns null
				// rather than an earlier partial value.
				file = null;
				Login(Credentials);
				string rootFolderId;
				string fileId;
				// This call sits outside the try, so an exception from it reaches the caller
				// without a retry.
				SplitUserAndDomain(fileMetadata.UniqueId, out rootFolderId, out fileId);
				try
				{
					LoggerManager.Logger.Debug("Downloading file content");
					byte[] data = DownloadContent(fileMetadata);
					LoggerManager.Logger.Debug("File content downloaded");
					
					string fileName;
					// Without a metadata name, the entry part of the unique ID names the temporary
					// file.
					if (fileMetadata.Name != null)
					{
						fileName = fileMetadata.Name;
					}
					else
					{
						string siteId;
						string entryId;
						SplitUserAndDomain(fileMetadata.UniqueId, out siteId, out entryId);
						fileName = entryId;
					}
					LoggerManager.Logger.Debug("File name - " + fileName);
					
					string tempPath = FileUtilities.SaveToTempFile(data, fileMetadata.Extension, fileName);
					LoggerManager.Logger.Debug("File content saved to a temporary file");
					
					SolvaTraFile downloadedFile = new SolvaTraFile(fileMetadata);
					// FileName copies the metadata name, so it stays null when the temporary file
					// was named from the entry ID.
					downloadedFile.FileName = fileMetadata.Name;
					downloadedFile.ContentPath = tempPath;
					file = downloadedFile;
					
					LoggerManager.Logger.Debug("Content path - " + file.ContentPath);
					LoggerManager.Logger.Debug("File name - " + file.FileName);
				}
				catch (Exception e)
				{
					LoggerManager.Logger.Debug(string.Concat("Sites GetFile failed - ", e));
					shouldRetry = ShouldRetry(e, retryCount);
				}
				if (! shouldRetry || retryCount <= 0)
				{
					break;
				}
				LoggerManager.Logger.Debug("Retrying GetFile");
				Logout();
				retryCount--;
			}
			
			LoggerManager.Logger.Debug("Done!!!");
			return file;
		}
		
		#region Folder COllAborators
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override List<SolvaTraCollaborator> GetFileCollaborators(SolvaTraFileMetadata fileMetadata)
		{
			// The closure holds the provider and the result so that RunWithRetry can run a
			// parameterless Action. The result is read back from it once that call returns.
			CollaboratorsClosure closure = new CollaboratorsClosure();
			closure.Provider = this;
			ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");
			ResolveFileKey(fileMetadata);
			LoggerManager.Logger.Info("EnterGetFileCollaborators");
			closure.Collaborators = null;
			RunWithRetry(new Action(closure.Run));
			return closure.Collaborators;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static SolvaTraPremissions ConvertRoleToPermissions (AclRole role)
		{
			// The reader role maps to Read and the writer role to ReadAndWrite. Any other role
			// value, including one that is null, falls through to Owner.
			string aclRole = null;
			aclRole = role.Value;
			if (string.Equals(aclRole, "http://schemas.google.com/acl/2007#reader"))
			{
				return SolvaTraPremissions.Read;
			}
			if (string.Equals(aclRole, "http://schemas.google.com/acl/2007#writer"))
			{
				return SolvaTraPremissions.ReadAndWrite;
			}
			return SolvaTraPremissions.Owner;
		}
		#endregion
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override List<SolvaTraFileMetadata> GetFilesList(SolvaTraFolder folder)
		{
			ArgChecker.AssertArgNotNull(folder, "folder");
			ResolveFolderKey(folder);
			// The work is done in GetFileMetadataByFolderId, which has its own retry loop.
			return GetFileMetadataByFolderId(folder.UniqueId);
		}
		#region Files list
		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<SolvaTraFileMetadata> GetFileMetadataByFolderId(string uniqueId)
		{
			
			LoggerManager.Logger.Debug("Entering GetItems");
			
			LoggerManager.Logger.Debug("Listing Items in folder"+uniqueId );
			int retryCount = MaxRetryCount;
			List<SolvaTraFileMetadata> list = null;
			while(true)
			{
				bool shouldRetry = false;
				LoggerManager.Logger.Debug("Retries left"+retryCount);
				list = null;
				Login(Credentials);
				try
				{
					string rootFolderId;
					string fileId;
					SplitUserAndDomain (uniqueId, out rootFolderId,out fileId);
					// The parent filter restricts the content feed to entries whose parent is the
					// first part of the folder's ID.
					FeedQuery query = new FeedQuery(BuildFeedUrl(SitesFeedType.Content) + "?parent=" + rootFolderId);
					
					LoggerManager.Logger.Debug("Computed query = "+query.Uri.AbsoluteUri);
					LoggerManager.Logger.Debug("Start,");
					
					AtomEntry[] entries = GoogleProvidersCommon.GetByQuery<SitesService>(query,ServiceHolder);
					LoggerManager.Logger.Debug("After calling GetByQuery - Entries {0}", entries.Length);
					list = new List<SolvaTraFileMetadata>();
					// Entries that ParseFileMetadata turns into null are skipped, so the list can
					// be shorter than the feed.
					foreach (AtomEntry currEntry in entries)
					{
						SolvaTraFileMetadata item = ParseFileMetadata(currEntry);
						if (item != null)
						{
							list.Add(item);
						}
					}
					LoggerManager.Logger.Debug("Exit,Entries:");
					// Success leaves the loop here directly; the check below runs only after an
					// exception.
					break;
				}
				catch (Exception e)
				{
					LoggerManager.Logger.Debug("Google Sites Exception:"+e);
					shouldRetry = ShouldRetry(e, retryCount);
				}
				// This is the same stop rule as the other loops, written as the positive case:
				// retry only while ShouldRetry agrees and attempts remain.
				if (shouldRetry && retryCount > 0)
				{
					LoggerManager.Logger.Debug("Retrying GetItems");
					Logout();
					retryCount--;
				}
				else
				{
					break;
				}
			}
			LoggerManager.Logger.Debug("Exit GetItems");
			return list;
		}
		#endregion Files list
	}
}
