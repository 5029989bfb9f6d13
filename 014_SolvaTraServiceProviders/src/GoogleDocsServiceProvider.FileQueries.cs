/*
 * Queries the Google Documents List service for file listings and sharing details, and maps each
 * returned entry to SolvaTra metadata or collaborator objects. Each public method builds a feed
 * query and runs it through documentsRequest.Service. It then converts the DocumentEntry or
 * AclEntry items, and ReadDocumentEntry does the per-document mapping. All methods share one retry
 * pattern: log in and run the query. When the exception text matches a known connection-failure
 * message, they log out, decrement a counter that starts at MaxRetryCount, and try again.
 * Credentials, login state and the request object are shared across the partial class, so each
 * attempt rebuilds its result from nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Client;
using Google.GData.Documents;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Enums;
using Google.GData.AccessControl;
using System.IO;
using GoogleDocsServiceProvider;
using Solvatra.Providers.ServiceProviders.Google.Common;
using SolvaTra.CredentialManagement;

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleDocsServiceProvider : AbstractServiceProvider
    {
		/// <summary>
		/// Returns the entries that the filtered shared-with query finds but the unfiltered query
		/// does not. Both queries carry the same filter-scope value built from credentials.Domain
		/// and differ only in enable-filter-scope. For example, if the filtered feed holds A, B and
		/// C and the unfiltered feed holds B, only A and C are mapped and returned. Matching
		/// compares SelfUri strings, so each first-feed entry scans the whole second feed.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SolvaTraFileMetadata[] GetSharedDocuments()
		{
			Boolean loop = false;
			int loopCount = MaxRetryCount;
			List<SolvaTraFileMetadata> ret;
			DocumentsListQuery query = null;
			DocumentsFeed feed, feed2;
			String st;

			do
			{
				loop = false;

				ret = null;
				st = credentials.Domain;

				Login(credentials);

				try
				{

					string includeSharedDocuments = "include-shared-documents";
					string statusrequired = "status-required";
					string enabledFilter = "enable-filter-scope";
					string filtername = "filter-scope";
					string sharedWith = "shared-with";
					string sLocation = "location";

					// The list is recreated on each attempt, so entries added during a failed pass
					// are not carried into the next pass.
					ret = new List<SolvaTraFileMetadata>();

					// With a domain value d, the filter-scope parameter becomes
					// shared-with-shared-with-location-d.
					string query_pieces = "-shared-with-location-" + st;

					string r = includeSharedDocuments + "=" + "true" + "&" +
							   statusrequired + "=" + "false" + "&" +
							   enabledFilter + "=" + "true" + "&" +
							   filtername + "=" + sharedWith + query_pieces;
					query = new DocumentsListQuery(r);

					// The filtered query runs first, and the feed it returns is the candidate set.
					feed = (DocumentsFeed)this.documentsRequest.Service.Query(query);

					r = includeSharedDocuments + "=" + "true" + "&" +
						statusrequired + "=" + "false" + "&" +
						enabledFilter + "=" + "false" + "&" +
						filtername + "=" + sharedWith + query_pieces;
					query = new DocumentsListQuery(r);

					// The second query repeats the same parameters with the filter scope disabled;
					// any entry it returns is left out of the result.
					feed2 = (DocumentsFeed)this.documentsRequest.Service.Query(query);

					foreach (AtomEntry entry in feed.Entries)
					{
						DocumentEntry DocEntry = (DocumentEntry)entry;
						if (feed2.Entries.Any(e => e.SelfUri.ToString().Equals(DocEntry.SelfUri.ToString())))
							continue;

						SolvaTraFileMetadata metadata = this.ReadDocumentEntry(DocEntry);

						ret.Add(metadata);
					}
				}
				catch (Exception ex)
				{
					LoggerManager.Logger.Debug("Exception " + ex);

					// Exceptions whose text contains none of these messages, and any exception on
					// the last attempt, are rethrown. One of these messages sets loop, which causes
					// a logout and another attempt.
					if (loopCount == 1 || !((ex.ToString().Contains("Stream encountered EOF while sending data")) ||
						(ex.ToString().Contains("Stream encountered EOF while receiving data")) ||
						(ex.ToString().Contains("The request was aborted: The connection was closed unexpectedly.")) ||
						(ex.ToString().Contains("The underlying connection was closed:")) ||
						(ex.ToString().Contains("The term 'file' is not recognized"))))
						throw;
					else
						loop = true;

				}

				// loopCount counts the attempts left. A retryable failure while loopCount is above
				// one logs out and decrements it. The loopCount == 1 test in the catch makes the
				// final attempt rethrow. With MaxRetryCount of 3, a query that keeps failing with
				// a listed message runs three times, and the third failure propagates.
				if (loop && loopCount > 0)
				{
					this.Logout();
					loopCount--;
				}

			} while (loop && loopCount > 0);



			// When MaxRetryCount is zero or less, the loopCount == 1 test never holds and the loop
			// condition fails after the first retryable error. The list built before that error,
			// empty or partly filled, is then returned.
			return ret.ToArray();
		}

		/// <summary>
		/// Lists documents from a single query whose filter-scope value is starred-stared, with
		/// shared documents included and status not required. Unlike GetSharedDocuments, there is
		/// no second feed to subtract, so every entry in the feed is mapped and added.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SolvaTraFileMetadata[] GetStaredDocuments()
		{
			Boolean loop = false;
			int loopCount = MaxRetryCount;
			List<SolvaTraFileMetadata> ret;
			DocumentsListQuery query = null;
			DocumentsFeed feed;
			String st;

			do
			{
				loop = false;

				ret = null;
				st = "starred";

				Login(credentials);

				try
				{
					string includeSharedDocuments = "include-shared-documents";
					string statusrequired = "status-required";
					string enabledFilter = "enable-filter-scope";
					string filtername = "filter-scope";
					string state = st;

					ret = new List<SolvaTraFileMetadata>();

					string query_pieces = "-stared";

					string r = includeSharedDocuments + "=" + "true" + "&" +
							   statusrequired + "=" + "false" + "&" +
							   enabledFilter + "=" + "true" + "&" +
							   filtername + "=" + state + query_pieces;
					query = new DocumentsListQuery(r);

					feed = (DocumentsFeed)this.documentsRequest.Service.Query(query);

					// Each entry is cast to DocumentEntry before mapping. An exception raised here
					// goes through the same message test as a failed query.
					foreach (AtomEntry entry in feed.Entries)
					{
						DocumentEntry DocEntry = (DocumentEntry)entry;

						SolvaTraFileMetadata metadata = this.ReadDocumentEntry(DocEntry);

						ret.Add(metadata);
					}

				}
				catch (Exception ex)
				{
					LoggerManager.Logger.Debug("Exception " + ex);

					// This uses the same retry rule as GetSharedDocuments. Listed connection
					// messages cause a logout and another attempt; other exceptions, and any
					// exception on the last attempt, are rethrown.
					if (loopCount == 1 || !((ex.ToString().Contains("Stream encountered EOF while sending data")) ||
						(ex.ToString().Contains("Stream encountered EOF while receiving data")) ||
						(ex.ToString().Contains("The request was aborted: The connection was closed unexpectedly.")) ||
						(ex.ToString().Contains("The underlying connection was closed:")) ||
						(ex.ToString().Contains("The term 'file' is not recognized"))))
						throw;
					else
						loop = true;

				}

				if (loop && loopCount > 0)
				{
					this.Logout();
					loopCount--;
				}

			} while (loop && loopCount > 0);



			return ret.ToArray();

		}

        /// <summary>
        /// Reads the access-control feed of one document and turns each ACL entry into a
        /// collaborator with one email address and one permission level. The document id used in
        /// the ACL address comes from SplitUrl applied to fileMetadata.UniqueId. The raw response
        /// is parsed into an AclFeed as Atom before the entries are walked.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override List<SolvaTraCollaborator> GetFileCollaborators(SolvaTraFileMetadata fileMetadata)
        {
            ArgChecker.AssertArgNotNull(fileMetadata, "fileMetadata");

			LoggerManager.Logger.Debug("GoogleDocsServiceProvider.GetFileCollaborators()");
			LoggerManager.Logger.Debug("fileMetadata: " + fileMetadata.UniqueId);

			Boolean loop = false;
			int loopCount = MaxRetryCount;
			
			List<SolvaTraCollaborator> retVal = null;

			do
            {
                loop = false;
                LoggerManager.Logger.Debug("do - " + loopCount);

				retVal = null;
				
				// Declared inside the loop so that the finally block closes only the stream this
				// attempt opened.
				Stream queryStream = null;
				this.Login(credentials);
                try
                {
                    string resourceId;
                    string documentId;
                    this.SplitUrl(fileMetadata.UniqueId, out resourceId, out documentId);

                    Uri aclAbsoluteUri = new Uri(String.Format("https://docs.google.com/feeds/default/private/full/{0}/acl", documentId));

                    LoggerManager.Logger.Debug("aclAbsoluteUri: " + aclAbsoluteUri.AbsoluteUri);
                    LoggerManager.Logger.Debug("Creating query");

                    // The ACL address is queried as a raw stream rather than a typed feed; the
                    // stream is then parsed into the AclFeed created next.
                    queryStream = this.documentsRequest.Service.Query(aclAbsoluteUri);

                    LoggerManager.Logger.Debug("Creating aclFeed");
                    AclFeed aclFeed = new AclFeed(aclAbsoluteUri, this.documentsRequest.Service);
                    aclFeed.Parse(queryStream, AlternativeFormat.Atom);

                    LoggerManager.Logger.Debug("Trying to close queryStream");
                    queryStream.Close();

                    LoggerManager.Logger.Debug("Creating retVal");
                    retVal = new List<SolvaTraCollaborator>();

                    LoggerManager.Logger.Debug("aclFeed.Entries.Count: " + aclFeed.Entries.Count);

                    foreach (AtomEntry aclEntry in aclFeed.Entries)
                    {
                        AclEntry aclDocEntry = (AclEntry)aclEntry;

                        // Role values other than owner, reader and writer keep this ReadOnly
                        // default.
                        SolvaTraPremissions premission = SolvaTraPremissions.ReadOnly;
                        switch (aclDocEntry.Role.Value)
                        {
                            case "owner":
                                premission = SolvaTraPremissions.Owner;
                                break;
                            case "reader":
                                premission = SolvaTraPremissions.ReadOnly;
                                break;
                            case "writer":
                                premission = SolvaTraPremissions.ReadWrite;
                                break;
                        }

                        // The ACL scope value becomes the collaborator's only email address; no
                        // other contact fields are filled.
                        string email = aclDocEntry.Scope.Value;

						SolvaTraContact contact = new SolvaTraContact();
						SolvaTraEmail email1 = new SolvaTraEmail();
						email1.Address = email;
						SolvaTraEmail em = email1;
						contact.Emails.Add(em);

						SolvaTraCollaborator collaborator = new SolvaTraCollaborator(contact, premission);
                        retVal.Add(collaborator);
                    }

                    LoggerManager.Logger.Debug("return retVal");
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Debug("Exception " + ex);
					// Like the list methods, this one retries only when one of the listed
					// connection messages appears. Every other exception, and any exception on
					// the last attempt, goes to HandleSyncException.
					if (loopCount == 1 || !((ex.ToString().Contains("Stream encountered EOF while sending data")) ||
						(ex.ToString().Contains("Stream encountered EOF while receiving data")) ||
						(ex.ToString().Contains("The request was aborted: The connection was closed unexpectedly.")) ||
						(ex.ToString().Contains("The underlying connection was closed:")) ||
						(ex.ToString().Contains("The term 'file' is not recognized"))))
						HandleSyncException(ex);
					else
						loop = true;
                }
				finally
				{

					// Closes the stream on paths where parsing threw before the Close call in the
					// try block was reached.
					if (queryStream != null)
						queryStream.Close();
					
				}

				// Logging out before the next pass makes the Login call at the top of the loop run
				// again for the retry.
				if (loop && loopCount > 0)
                {
                    LoggerManager.Logger.Debug("Logging out before retry");
                    this.Logout();
                    loopCount--;
                }

			} while (loop && loopCount > 0);



			// retVal is null here when the final attempt failed and HandleSyncException returned
			// instead of throwing.
			LoggerManager.Logger.Debug("return retVal");
            return retVal;
        }


		/// <summary>
		/// Checks the folder argument and passes its UniqueId to GetFilesInFolder; that id may be
		/// the root folder id.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override List<SolvaTraFileMetadata> GetFilesList(SolvaTraFolder folder)
		{
			ArgChecker.AssertArgNotNull(folder, "folder");

			LoggerManager.Logger.Debug("GoogleDocsServiceProvider.GetFilesList");
			string folderId = folder.UniqueId;
            LoggerManager.Logger.Debug("folder.Uri: " + folderId);

			return GetFilesInFolder(folderId);
		}

		/// <summary>
		/// Lists the non-folder entries directly inside a folder. The root folder id keeps the base
		/// folder feed address. Any other id is split with SplitUrl, and its document id selects
		/// that folder's contents feed. Unlike the other methods, login runs only when isLoggedIn
		/// is false, so a session from earlier calls is reused.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private List<SolvaTraFileMetadata> GetFilesInFolder(String folderId)
        {
			Boolean loop = false;
			int loopCount = MaxRetryCount;
			 List<SolvaTraFileMetadata> retVal;
				DocumentsListQuery query;
				DocumentEntry[] docEnteries;
						
			do
            {
                loop = false;
				LoggerManager.Logger.Debug("do - " + loopCount);

				retVal = null;

				if (!isLoggedIn)
					Login(credentials);
                try
                {
                    // Query for the folder's contents
                    query = new DocumentsListQuery(GoogleProvidersCommon.FolderBaseUri);
                    // Only non-root ids are split, because the root id is matched against
                    // GoogleProvidersCommon.RootFolderId and needs no contents address.
                    if (folderId != GoogleProvidersCommon.RootFolderId)
                    {
                        string resourceId;
                        string documentId;
                        this.SplitUrl(folderId, out resourceId, out documentId);

						query.Uri = new Uri(String.Format("https://docs.google.com/feeds/default/private/full/{0}/contents", documentId));
                        LoggerManager.Logger.Debug("query.Uri: " + query.Uri.AbsoluteUri);
                    }

                    LoggerManager.Logger.Debug("getting folder's contents ");

                    // GetByQuery returns the entries as an array that still includes subfolders;
                    // they are removed in the next step.
                    docEnteries = GoogleProvidersCommon.GetByQuery(query, this.documentsRequest);

                    LoggerManager.Logger.Debug("docFeed.Entries.Count ", docEnteries.Length);
                    // Folders are filtered out, and only the remaining entries are mapped to
                    // metadata.
                    retVal = docEnteries.Where(f => !f.IsFolder).Select(
                        f => this.ReadDocumentEntry(f)).ToList();
					
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Debug("Exception " + ex);
					// Only the three listed EOF and connection-abort messages trigger a retry. The
					// other two messages checked elsewhere, and any exception on the last attempt,
					// go to HandleSyncException here.
					if (loopCount == 1 || !((ex.ToString().Contains("Stream encountered EOF while sending data")) ||
						(ex.ToString().Contains("Stream encountered EOF while receiving data")) ||
						(ex.ToString().Contains("The request was aborted: The connection was closed unexpectedly."))))
						HandleSyncException(ex);
					else
						loop = true;

				}

				// After Logout, the next pass tests isLoggedIn again before it decides whether to
				// log in.
				if (loop && loopCount > 0)
                {
                    LoggerManager.Logger.Debug("Logging out before retry");
                    this.Logout();
                    loopCount--;
                }

			} while (loop && loopCount > 0);


			
			// retVal is null here only when a failed pass went to HandleSyncException and it
			// returned without throwing.
			if (retVal == null)
            {
                LoggerManager.Logger.Debug("list is null");
            }
            else
            {
                LoggerManager.Logger.Debug("returning list, count is {0}", retVal.Count);
            }

			return retVal;
		}

		/// <summary>
		/// Fetches one document's metadata. It uses fileId directly as the query address and maps
		/// the first entry of the returned feed. The argument check and log lines sit inside the
		/// loop, so they repeat on every retry. UpdateTokens receives the whole entry collection
		/// before the first entry is read.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override SolvaTraFileMetadata GetFileMetadata(string fileId)
        {
			Boolean loop = false;
			int loopCount = MaxRetryCount;
			
			SolvaTraFileMetadata retVal;
			DocumentsListQuery query;
			DocumentsFeed docFeed;

			do
            {
                loop = false;
				retVal = null;

				ArgChecker.AssertArgNotNull(fileId, "fileId");
                LoggerManager.Logger.Debug("GoogleDocsServiceProvider.GetFileMetadata");

                LoggerManager.Logger.Debug("fileId: " + fileId);


                // Login runs on every pass here, whether or not a session already exists.
                Login(credentials);
                try
                {
                    query = new DocumentsListQuery(fileId);
                    
					
					LoggerManager.Logger.Debug("getting document info ");
                    docFeed = (DocumentsFeed)this.documentsRequest.Service.Query(query);

					this.UpdateTokens(docFeed.Entries);
                    LoggerManager.Logger.Debug("docFeed.Entries.Count ", docFeed.Entries.Count);

                    SolvaTraFileMetadata metadata = null;
                    // Only entry zero is mapped; any further entries in the feed are passed to
                    // UpdateTokens but not returned.
                    if (docFeed.Entries[0] != null)
                    {
                        LoggerManager.Logger.Debug("make sure single entry");
                        metadata = ReadDocumentEntry((DocumentEntry)docFeed.Entries[0]);
						
					}

                    retVal = metadata;
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Debug("Exception ", ex);
                    // Listed connection messages lead to logout and retry; other exceptions, and
                    // any exception on the last attempt, are rethrown.
                    if (loopCount == 1 || !((ex.ToString().Contains("Stream encountered EOF while sending data")) ||
                        (ex.ToString().Contains("Stream encountered EOF while receiving data")) ||
                        (ex.ToString().Contains("The request was aborted: The connection was closed unexpectedly.")) ||
                        (ex.ToString().Contains("The underlying connection was closed:")) ||
                        (ex.ToString().Contains("The term 'file' is not recognized"))))
                        throw;
                    else
                        loop = true;

                }

                if (loop && loopCount > 0)
                {
                    this.Logout();
                    loopCount--;
                }

            } while (loop && loopCount > 0);
            return retVal;
        }




    }
}
