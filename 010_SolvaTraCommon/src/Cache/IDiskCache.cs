using System;
using System.Net;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Cache
{
	/// <summary>
	/// Complete the operation by calling the call back function
	/// </summary>
	/// <param name="filePath">local cache file path of the target url</param>
	/// <param name="ex">any exception captured when attempting downloading the target url</param>
	/// <param name="canceled">whether or not the task was canceled, if yes then filePath will be null</param>
	public delegate void DownloadFileAsyncCallback(string filePath, Exception ex, bool canceled);

	/// <summary>
	/// Download the file at fileUrl from the server, and save it into the specified local path
	/// </summary>
	/// <param name="fileUrl">the file url to download</param>
	/// <param name="downloadPath">the local path to save the cached file</param>
	/// <param name="opHandle">the operation handle, can be null</param>
	/// <param name="callback">the callback function when the download operation completes</param>
	/// <param name="validateCallback">callback used to validate the response</param>
	public delegate void DownloadFileAsync(Uri fileUrl, string downloadPath, OperationHandle opHandle, Action<Exception> callback, Func<WebResponse, bool> validateCallback);
}
