/*
 * Deletes Google Docs documents and folders, and downloads documents to local files, each inside
 * the same retry loop. Each pass logs in if the shared isLoggedIn flag is false, then makes its
 * request inside a try block. On failure it searches the exception's text for certain HTTP status
 * names. On a match with retries left it logs out, decrements the counter and loops. Otherwise it
 * passes the exception to HandleException.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using Google.Documents;
using SolvaTra.Common.Objects;

namespace SolvaTra.ServiceProviders
{
	public partial class GoogleDocsServiceProvider : AbstractServiceProvider
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void DeleteFile(
			SolvaTraFileMetadata fileMetadata, bool overwrite)
		{
			AssertArgNotNull(fileMetadata, "fileMetadata");
			AssertArgNotNullOrEmpty(GetMetadataUniqueId(fileMetadata),
				"fileMetadata.UniqueId");
			WriteDebug(GetLogger(), "Entering DeleteFile");
			LogDebugWithTwoValues(GetLogger(),
				"Deleting file: {0}, overwrite: {1}",
				GetMetadataUniqueId(fileMetadata), overwrite);

			// retryCount counts retries, not attempts. With MaxRetryCount 3 a pass can run at 3,
			// 2, 1 and 0, so four passes in all; at 0 every exception goes to HandleException.
			var retryCount = MaxRetryCount;
			bool retry;
			do
			{
				// Cleared at the start of each pass so that only a matching exception in this pass
				// keeps the loop going.
				retry = false;
				WriteDebug(GetLogger(),
					ConcatObjects("Attempts left: ", retryCount));

				var uniqueId = GetMetadataUniqueId(fileMetadata);

				if (!isLoggedIn)
					Login(credentials);

				try
				{
					string documentId, remainder;
					// Only the first part of the split id is used to build the entry URI;
					// remainder is ignored.
					SplitUrl(uniqueId, out documentId, out remainder);

					var uploadUri = new Uri(ConcatStrings(
						"https://docs.google.com/feeds/default/private/full/",
						documentId));
					WriteDebug(GetLogger(),
						ConcatStrings("Upload URI: ", GetUriString(uploadUri)));

					string etag;
					// With overwrite the wildcard etag "*" is sent; otherwise the request carries
					// the etag stored in the metadata's "etag" attribute.
					if (overwrite)
						etag = "*";
					else
						etag = GetHashtableValue(
							GetMetadataAttributes(fileMetadata), "etag").ToString();

					WriteDebug(GetLogger(), ConcatStrings("ETag: ", etag));
					WriteDebug(GetLogger(), "Deleting entry...");

					DeleteEntry(documentsRequest.Service, uploadUri, etag);

					WriteDebug(GetLogger(), "File deleted.");
				}
				catch (Exception e)
				{
					WriteDebug(GetLogger(),
						ConcatObjects("Server blew up: ", e));

					// && binds tighter than ||, so HandleException runs when no retries are left
					// or when none of the status names appears. For example, text containing
					// "InternalServerError" with retryCount 2 sets retry instead.
					if (retryCount == 0 ||
						!StringContains(e.ToString(),
							HttpStatusCode.Found.ToString()) &&
						!StringContains(e.ToString(),
							HttpStatusCode.InternalServerError.ToString()) &&
						!StringContains(e.ToString(),
							HttpStatusCode.Redirect.ToString()) &&
						!StringContains(e.ToString(),
							HttpStatusCode.RedirectMethod.ToString()))
					{
						HandleException(e);
					}
					else
					{
						retry = true;
					}
				}

				// Leaves after a pass that needs no retry; the retryCount test also ends the loop
				// once the counter reaches zero.
				if (!retry || retryCount <= 0)
					break;

				WriteDebug(GetLogger(), "Retrying...");
				// Logging out here makes the next pass reach the login check at the top of the
				// loop.
				Logout();
				retryCount--;
			} while (true);

			WriteDebug(GetLogger(), "Exiting DeleteFile");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void DeleteFolder(
			SolvaTraFolder folder)
		{
			AssertArgNotNull(folder, "folder");
			WriteDebug(GetLogger(), "Entering DeleteFolder");
			WriteDebug(GetLogger(),
				ConcatStrings("Deleting directory: ", GetFolderUniqueId(folder)));

			var retryCount = MaxRetryCount;
			bool retry;
			do
			{
				retry = false;
				WriteDebug(GetLogger(),
					ConcatObjects("Attempts left: ", retryCount));

				if (!isLoggedIn)
					Login(credentials);

				try
				{
					string folderId, remainder;
					SplitUrl(GetFolderUniqueId(folder),
						out folderId, out remainder);

					var feedUrl = ConcatStrings(
						"https://docs.google.com/feeds/default/private/full/folder%3A",
						folderId);
					WriteDebug(GetLogger(), ConcatStrings("Feed Url: ", feedUrl));

					// The folder feed is fetched and its first entry deleted. An empty feed makes
					// First throw InvalidOperationException, which goes through the same
					// status-text check.
					var dirFeed = documentsRequest.Get<Document>(
						new Uri(feedUrl));
					documentsRequest.Delete<Document>(dirFeed.Entries.First());

					WriteDebug(GetLogger(), "Directory deleted.");
				}
				catch (Exception e)
				{
					WriteDebug(GetLogger(),
						ConcatObjects("Server blew up: ", e));

					// Unlike DeleteFile and GetFile, this check does not accept RedirectMethod.
					if (retryCount == 0 ||
						!StringContains(e.ToString(),
							HttpStatusCode.Found.ToString()) &&
						!StringContains(e.ToString(),
							HttpStatusCode.InternalServerError.ToString()) &&
						!StringContains(e.ToString(),
							HttpStatusCode.Redirect.ToString()))
					{
						HandleException(e);
					}
					else
					{
						retry = true;
					}
				}

				if (!retry || retryCount <= 0)
					break;

				WriteDebug(GetLogger(), "Retrying...");
				Logout();
				retryCount--;
			} while (true);

			WriteDebug(GetLogger(), "Exiting DeleteFolder");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override SolvaTraFile GetFile(SolvaTraFileMetadata fileMetadata)
		{
			WriteDebug(GetLogger(), "Entering GetFile");

			// A null argument is only logged here. The ArgumentNullException below is thrown
			// outside the try block, so it reaches the caller without a retry or HandleException.
			if (fileMetadata == null)
				WriteDebug(GetLogger(), "fileMetadata is null");
			else
				WriteDebug(GetLogger(), ConcatStrings("Retrieving file: ",
					GetMetadataUniqueId(fileMetadata)));

			var retryCount = MaxRetryCount;
			SolvaTraFile result;
			bool retry;
			do
			{
				retry = false;
				WriteDebug(GetLogger(),
					ConcatObjects("Attempts left: ", retryCount));

				var extension = string.Empty;
				// Reset each pass so that a failed final pass whose HandleException returns leaves
				// result null.
				result = null;
				var exportFormat = Document.DownloadType.doc;

				if (fileMetadata == null)
					throw new ArgumentNullException();

				if (!isLoggedIn)
					Login(credentials);

				string feedUri, entryId;
				// Login, this split and the ContentType lookup sit outside the try block, so their
				// exceptions are not retried.
				SplitUrl(GetMetadataUniqueId(fileMetadata),
					out feedUri, out entryId);

				var contentType = GetHashtableValue(
					GetMetadataAttributes(fileMetadata), "ContentType").ToString();
				var officeFileType = GetMetadataFileType(fileMetadata);

				// Any other file type keeps an empty extension and the doc export format. The
				// extension is only logged.
				switch (officeFileType)
				{
					case OfficeFileType.Document:
						extension = "doc";
						exportFormat = Document.DownloadType.doc;
						break;
					case OfficeFileType.Spreadsheet:
						extension = "xls";
						exportFormat = Document.DownloadType.xls;
						break;
					case OfficeFileType.Presentation:
						extension = "ppt";
						exportFormat = Document.DownloadType.ppt;
						break;
				}

				WriteDebug(GetLogger(), ConcatStrings("ContentType: ", contentType));
				WriteDebug(GetLogger(), ConcatStrings("File extension: ", extension));

				try
				{
					WriteDebug(GetLogger(), "Downloading file...");

					var fileData = DownloadContent(fileMetadata, exportFormat);

					// An empty download becomes an ApplicationException. Unless its text contains
					// one of the status names, it is handed to HandleException.
					if (fileData == null || !fileData.Any())
						throw new ApplicationException("Downloaded file is empty.");

					WriteDebug(GetLogger(), "File downloaded.");

					string fileName;
					// When the metadata has no name, the second part of the split unique id names
					// the local file. The result's name below still comes from the metadata.
					if (!IsNullOrEmptyString(GetMetadataName(fileMetadata)))
					{
						fileName = GetMetadataName(fileMetadata);
					}
					else
					{
						string fileUrl, fileId;
						SplitUrl(GetMetadataUniqueId(fileMetadata),
							out fileUrl, out fileId);
						fileName = fileId;
					}

					WriteDebug(GetLogger(), ConcatStrings("File name: ", fileName));

					var localPath = CreateDocumentFromBytes(fileData,
						GetMetadataFileType(fileMetadata), fileName);

					WriteDebug(GetLogger(), "File saved locally.");

					var solvaTraFile = new SolvaTraFile(fileMetadata);
					SetFileName(solvaTraFile, GetMetadataName(fileMetadata));
					SetFileLocalPath(solvaTraFile, localPath);
					result = solvaTraFile;

					WriteDebug(GetLogger(),
						ConcatStrings("Result file: ", GetFileName(result)));
					WriteDebug(GetLogger(),
						ConcatStrings("Local path: ", GetFileLocalPath(result)));
				}
				catch (Exception e)
				{
					WriteDebug(GetLogger(),
						ConcatObjects("Server blew up: ", e));

					if (retryCount == 0 ||
						!StringContains(e.ToString(),
							HttpStatusCode.Found.ToString()) &&
						!StringContains(e.ToString(),
							HttpStatusCode.InternalServerError.ToString()) &&
						!StringContains(e.ToString(),
							HttpStatusCode.Redirect.ToString()) &&
						!StringContains(e.ToString(),
							HttpStatusCode.RedirectMethod.ToString()))
					{
						HandleException(e);
					}
					else
					{
						retry = true;
					}
				}

				if (!retry || retryCount <= 0)
					break;

				WriteDebug(GetLogger(), "Retrying...");
				Logout();
				retryCount--;
			} while (true);

			WriteDebug(GetLogger(), "Exiting GetFile");
			// Null if the last pass failed and HandleException returned instead of throwing.
			return result;
		}
	}
}
