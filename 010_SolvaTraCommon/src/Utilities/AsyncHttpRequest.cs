/*
 * Sends a WebRequest asynchronously and hands the response to the caller as a string, a parsed
 * JsonObject or a file written to disk. Each public entry point packs its arguments into an
 * AsyncRequestArgs object, which travels as the async state through every stage: the optional
 * upload of the request body, a one-shot timeout timer, a thread-pool call to BeginGetResponse,
 * and the reading of the response. Canceling the operation handle aborts the request, and progress
 * goes to the handle in separate sub-ranges for upload and response. The logging context captured
 * when the args are built is pushed again in each callback, and failures go to the error callback
 * together with the body of an HTTP error response when one came back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    public static class AsyncHttpRequest
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void GetResponseFile(
            WebRequest httpRequest,
            MultiPartsData partsData,
            byte[] requestBody,
            string destinationFilePath,
            IOperationHandle operationHandle,
            Action<string> responseCallback,
            Action<Exception, string> errorCallback = null,
            Func<WebResponse, bool> validateCallback = null)
        {
            // Only file mode needs a destination; the string and JSON entry points take none.
            ArgChecker.AssertArgNotNullOrEmpty(destinationFilePath, "destinationFilePath");

            // Setting FileCallback, rather than StringCallback or JsonCallback, is what makes
            // HandleWebResponse write the body to disk.
            AsyncRequestArgs asyncRequestArgs = new AsyncRequestArgs(operationHandle)
            {
                HttpRequest = httpRequest,
                DestinationFilePath = destinationFilePath,
                FileCallback = responseCallback,
                ErrorCallback = errorCallback,
                ValidateCallback = validateCallback,
                RequestMultiPartsBody = partsData,
                Body = requestBody
            };

            BeginGetResponse(httpRequest, asyncRequestArgs);
        }

        public static void GetResponseString(
            WebRequest httpRequest,
            MultiPartsData partsData,
            byte[] requestBody,
            IOperationHandle operationHandle,
            Action<string> responseCallback,
            Action<Exception, string> errorCallback = null,
            Func<WebResponse, bool> validateCallback = null)
        {
            // StringCallback is the only response callback set, so the body is read as text; on
            // failure without an errorCallback, this callback is invoked with null.
            AsyncRequestArgs asyncRequestArgs = new AsyncRequestArgs(operationHandle)
            {
                HttpRequest = httpRequest,
                StringCallback = responseCallback,
                ErrorCallback = errorCallback,
                ValidateCallback = validateCallback,
                RequestMultiPartsBody = partsData,
                Body = requestBody
            };

            BeginGetResponse(httpRequest, asyncRequestArgs);
        }

        public static void GetResponseJson(
            WebRequest httpRequest,
            MultiPartsData partsData,
            byte[] requestBody,
            IOperationHandle operationHandle,
            Action<JsonObject> responseCallback,
            Action<Exception, string> errorCallback = null,
            Func<WebResponse, bool> validateCallback = null)
        {
            // With only JsonCallback set, the body is parsed straight from the stream; if no
            // errorCallback is given, a failure produces only a log entry, since
            // HandleResponseError has no JSON fallback.
            AsyncRequestArgs asyncRequestArgs = new AsyncRequestArgs(operationHandle)
            {
                HttpRequest = httpRequest,
                JsonCallback = responseCallback,
                ErrorCallback = errorCallback,
                ValidateCallback = validateCallback,
                RequestMultiPartsBody = partsData,
                Body = requestBody
            };

            BeginGetResponse(httpRequest, asyncRequestArgs);
        }

        /// <summary>
        /// To be used only by OpenFileByUrl command for backwards compatibility.
        /// </summary>
        public static void DownloadFileAsync(Uri fileUrl, string downloadPath, OperationHandle opHandle, Action<Exception> callback, Func<WebResponse, bool> validateCallback = null)
        {
            ArgChecker.AssertArgNotNull(callback, "callback");

            // Success and failure both map onto the single callback, where null means the download
            // finished; the file path passed to the success lambda is discarded.
            GetResponseFile(
                WebRequest.Create(fileUrl),
                null,
                null,
                downloadPath,
                opHandle,
                s => callback?.Invoke(null),
                (exception, s) => callback?.Invoke(exception),
                response =>
                {
                    // Exceptions from the caller's validator are logged and the response is then
                    // treated as valid, as it is when no validator was supplied.
                    try
                    {
                        if (validateCallback != null)
                            return validateCallback(response);
                    }
                    catch (Exception e)
                    {
                        _log.Error("Exception in call to validate response callback", e);
                    }

                    return true;
                }
            );
        }

        /// <summary>
        /// Entry to the request pipeline shared by the three public methods. Abort stays subscribed
        /// to Canceled until OnGetResponseCompleted removes it, so canceling before the response is
        /// handled makes the pending Begin/End call complete with an exception that reaches
        /// HandleResponseError.
        /// </summary>
        private static void BeginGetResponse(WebRequest httpRequest, AsyncRequestArgs args)
        {
            // Cancel on operation cancel HAS to be the first listener in queue! does not ensure execution
            // and will later run the operationHandle.Dispose so everything else will not run
            args.OperationHandle.Canceled += httpRequest.Abort;
            HandleRequestContent(args);
        }

        /// <summary>
        /// Sets ContentLength before any stream is requested, because a WebRequest does not accept
        /// a new length once the request has started. Multipart data takes precedence, then the raw
        /// body, else 0. For example, a 2500-byte body with no multipart data gives ContentLength
        /// 2500 and goes through the upload path; a null or empty body gives 0 and goes straight to
        /// waiting for the response.
        /// </summary>
        private static void HandleRequestContent(AsyncRequestArgs args)
        {
            WebRequest httpRequest = args.HttpRequest;
            if (args.RequestMultiPartsBody != null)
            {
                httpRequest.ContentLength = args.RequestMultiPartsBody.GetLength();
            }
            else if (!args.Body.IsNullOrEmpty())
            {
                httpRequest.ContentLength = args.Body.Length;
            }
            else
            {
                httpRequest.ContentLength = 0;
            }

            if (httpRequest.ContentLength > 0)
            {
                httpRequest.BeginGetRequestStream(OnGetRequestStreamCompleted, args);
            }
            else
            {
                HandleBeginGetResponse(args);
            }
        }

        /// <summary>
        /// Starts the response phase; because the timeout timer is armed here, it covers waiting
        /// for the response but not any upload before it.
        /// </summary>
        private static void HandleBeginGetResponse(AsyncRequestArgs args)
        {
            WebRequest httpRequest = args.HttpRequest;
            // A Timeout of -1 (Timeout.Infinite) means no limit, so no timer is created; otherwise
            // the timer fires once after Timeout milliseconds, with the period of -1 disabling
            // repeats.
            if (httpRequest.Timeout != -1)
            {
                args.TimeoutTimer = new Timer(OnTimeoutReached, args, httpRequest.Timeout, -1);
            }

            // BeginGetResponse is started from a pool thread so the caller does not wait on it. An
            // exception while starting goes only to ErrorCallback; HandleResponseError and its
            // fallback callbacks are not used on this path.
            CommonUtils.QueueUserWorkItemSafe(_log, () =>
            {
                try
                {
                    httpRequest.BeginGetResponse(OnGetResponseCompleted, args);
                }
                catch (Exception e)
                {
                    args.ErrorCallback?.Invoke(e, "Failed starting the request");
                }
            });
        }

        /// <summary>
        /// Aborting makes the pending response completion fail, which OnGetResponseCompleted routes
        /// to HandleResponseError. Exceptions are logged rather than thrown because they would
        /// otherwise escape on a timer thread.
        /// </summary>
        private static void OnTimeoutReached(object state)
        {
            try
            {
                AsyncRequestArgs asyncRequestArgs = (AsyncRequestArgs)state;
                string ndc = GetNDCForAsyncCallback(asyncRequestArgs.NDC);
                using (ndc != null ? NDC.Push(ndc + "&") : null)
                {
                    _log.Debug("Aborting request due to timeout.");
                }
                asyncRequestArgs.HttpRequest.Abort();
            }
            catch (Exception ex)
            {
                _log.Error("Failed aborting request", ex);
            }
        }

        /// <summary>
        /// Upload stage, reached only when ContentLength is positive: it writes the raw body or the
        /// multipart data into the request stream, then starts a new sub-range for the response and
        /// hands over to HandleBeginGetResponse.
        /// </summary>
        private static void OnGetRequestStreamCompleted(IAsyncResult ar)
        {
            var requestArgs = (AsyncRequestArgs)ar.AsyncState;

            // TimeoutTimer is created later, in HandleBeginGetResponse, so on this path it is
            // normally still null.
            if (requestArgs.TimeoutTimer != null)
            {
                requestArgs.TimeoutTimer.SafeDispose(false);
            }

            string ndc = GetNDCForAsyncCallback(requestArgs.NDC);
            using (ndc != null ? NDC.Push(ndc + "&") : null)
            {
                // Upload progress is reported inside a sub-range started with 0.8, and the
                // response later inside one started with 0.2; the finally block disposes this
                // sub-range whether or not the upload succeeds.
                IDisposable uploadSubRange = requestArgs.OperationSubRange = requestArgs.OperationHandle.StartProgressSubRange(0.8);
                try
                {
                    using (Stream requestStream = requestArgs.HttpRequest.EndGetRequestStream(ar))
                    {
                        if (requestArgs.Body != null)
                        {
                            // copy the request in the buffer to the stream
                            using (MemoryStream memoryStream = new MemoryStream(requestArgs.Body))
                            {
                                const int bufferSize = 1024;
                                int totalBytesCopied = 0;

                                byte[] buffer = new byte[bufferSize];
                                int bytesCopied;
                                // Copies in 1024-byte chunks and stops early once the operation is
                                // canceled.
                                while ((bytesCopied = memoryStream.Read(buffer, 0, buffer.Length)) > 0 &&
                                       !requestArgs.OperationHandle.IsCanceled)
                                {
                                    // reporting progress once in an interval is unwise on positive connections 
                                    // as it creates overload in posting the progress work on the synchronization context operation queue.
                                    requestStream.Write(buffer, 0, bytesCopied);
                                    totalBytesCopied += bytesCopied;
                                    // Progress is bytes written over ContentLength: a 2500-byte
                                    // body reports 1024/2500 = 0.4096, then 0.8192, then 1.0 after
                                    // the final 452-byte chunk.
                                    requestArgs.OperationHandle.ReportProgress(totalBytesCopied / (double)requestArgs.HttpRequest.ContentLength);
                                }
                            }
                        }
                        else if (requestArgs.RequestMultiPartsBody != null)
                        {
                            // The multipart data writes itself through FillStream and is given the
                            // operation handle.
                            requestArgs.RequestMultiPartsBody.FillStream(requestStream, requestArgs.OperationHandle);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Exception was thrown while filling request stream.", ex);
                    // A failed upload ends the request here: the response is never requested, and
                    // the error goes through the same handler as response failures.
                    HandleResponseError(requestArgs, ex);
                    return;
                }
                finally
                {
                    uploadSubRange?.Dispose();
                }
            }

            // Reached only when the upload did not throw.
            requestArgs.OperationSubRange = requestArgs.OperationHandle.StartProgressSubRange(0.2);
            HandleBeginGetResponse(requestArgs);
        }

        /// <summary>
        /// Final stage for every request that reached BeginGetResponse. EndGetResponse throws for
        /// aborted requests and, with HttpWebRequest, for error status codes; both go to
        /// HandleResponseError. The finally block always unsubscribes Abort from Canceled and
        /// releases the response sub-range, even when a reader has already released it.
        /// </summary>
        private static void OnGetResponseCompleted(IAsyncResult ar)
        {
            var requestArgs = (AsyncRequestArgs)ar.AsyncState;
            try
            {
                // make sure timer is not left behind and does not try to abort a finished request
                requestArgs.TimeoutTimer.SafeDispose(false);

                string ndc = GetNDCForAsyncCallback(requestArgs.NDC);
                using (ndc != null ? NDC.Push(ndc + "&") : null)
                {
                    _log.InfoFormat("Response received [{0}]", requestArgs);
                    // The response is disposed after the callback has run, so callbacks must not
                    // keep the WebResponse.
                    using (WebResponse webResponse = requestArgs.HttpRequest.EndGetResponse(ar))
                    {
                        HandleWebResponse(requestArgs, webResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleResponseError(requestArgs, ex);
            }
            finally
            {
                requestArgs.OperationHandle.Canceled -= requestArgs.HttpRequest.Abort;
                requestArgs.OperationSubRange.SafeDispose(false);
                requestArgs.OperationSubRange = null;
            }
        }

        /// <summary>
        /// Reports a failure in exactly one way. With an ErrorCallback, a WebException that carries
        /// a server response has its body read as text and passed along, so callers can see an
        /// error payload; otherwise the text is null. Without an ErrorCallback it falls back to
        /// StringCallback or FileCallback with null, and a JSON-only request gets only the log
        /// entry. Exceptions thrown by the callbacks themselves are caught and logged, because this
        /// runs on async completion threads.
        /// </summary>
        private static void HandleResponseError(AsyncRequestArgs requestArgs, Exception ex)
        {
            try
            {
                var webException = ex as WebException;
                if (requestArgs.ErrorCallback != null)
                {
                    if (webException?.Response != null)
                    {
                        using (HttpWebResponse errorResponse = (HttpWebResponse)webException.Response)
                        {
                            var responseString = ReadStringFromResponse(errorResponse, requestArgs);
                            _log.Error("Exception was thrown while sending request async. calling error callback.", ex);
                            requestArgs.ErrorCallback(ex, responseString);
                        }
                    }
                    else
                    {
                        _log.Error("Exception was thrown while sending request async. calling error callback.", ex);
                        requestArgs.ErrorCallback(ex, null);
                    }
                }
                else if (requestArgs.StringCallback != null)
                {
                    requestArgs.StringCallback(null);
                }
                else if (requestArgs.FileCallback != null)
                {
                    requestArgs.FileCallback(null);
                }
                else
                {
                    _log.ErrorFormatEx("No error callback [{0}]", ex, requestArgs);
                }
            }
            catch (Exception innerEx)
            {
                _log.Error("Exception was thrown while calling error callback.", innerEx);
            }
        }

        /// <summary>
        /// When the validator returns false, the chosen callback still runs but receives null, and
        /// the body is never read. Exactly one callback receives the result, in the order string,
        /// then JSON, then file.
        /// </summary>
        private static void HandleWebResponse(AsyncRequestArgs requestArgs, WebResponse webResponse)
        {
            // first validate response
            bool isValid = requestArgs.ValidateCallback == null || requestArgs.ValidateCallback(webResponse);
            _log.DebugFormat("Response call callback... [Valid: {0}]", isValid);

            if (requestArgs.StringCallback != null)
            {
                // and then callback with the desired data
                string responseString = null;
                if (isValid)
                {
                    responseString = ReadStringFromResponse(webResponse, requestArgs);
                }

                requestArgs.StringCallback(responseString);
            }
            else if (requestArgs.JsonCallback != null)
            {
                JsonObject responseJson = null;
                if (isValid)
                {
                    responseJson = ReadJsonFromResponse(webResponse, requestArgs);
                }

                requestArgs.JsonCallback(responseJson);
            }
            else if (requestArgs.FileCallback != null)
            {
                string destinationFilePath = null;
                if (isValid)
                {
                    destinationFilePath = DownloadFile(requestArgs, webResponse);
                }

                requestArgs.FileCallback(destinationFilePath);
            }
            else
            {
                _log.ErrorFormat("No response callback [{0}]", requestArgs);
            }
        }

        /// <summary>
        /// Turns the NDC captured when the args were built into the value to push for this
        /// callback. If that value equals the thread's current NDC, the stack is popped until Pop
        /// yields null or empty, and the entries are joined with spaces in pop order, which leaves
        /// the stack empty. Only the text after the last '&amp;' is kept, because callers push the
        /// result with a trailing '&amp;' that marks each async hop. Example: 'req&amp; sub' keeps
        /// ' sub', which trimming turns into 'sub'.
        /// </summary>
        private static string GetNDCForAsyncCallback(string ndc)
        {
            if (ndc != null)
            {
                if (ndc == NDC.Current)
                {
                    StringBuilder ndcBuilder = new StringBuilder();

                    string previousItemValue = NDC.Pop();
                    if (!previousItemValue.IsNullOrEmpty())
                    {
                        ndcBuilder.Append(previousItemValue);
                    }

                    previousItemValue = NDC.Pop();
                    while (!previousItemValue.IsNullOrEmpty())
                    {
                        ndcBuilder.Append(" ");
                        ndcBuilder.Append(previousItemValue);
                        previousItemValue = NDC.Pop();
                    }

                    ndc = ndcBuilder.ToString();
                }

                // remove current async parent ndc
                int splittingIdIndex = ndc.LastIndexOf('&');
                // An index of 0 is not stripped, so a value starting with '&' keeps it; -1 means
                // there is no marker and the value stays whole.
                if (splittingIdIndex > 0)
                {
                    ndc = ndc.Substring(splittingIdIndex + 1);
                }

                ndc = ndc.TrimStart(' ');
            }

            return ndc;
        }

        /// <summary>
        /// Writes the body to the destination, whose extension may come from the response, and
        /// returns that path for FileCallback. The response sub-range is released here, so the
        /// finally block in OnGetResponseCompleted then finds null.
        /// </summary>
        private static string DownloadFile(AsyncRequestArgs requestArgs, WebResponse webResponse)
        {
            try
            {
                string filePath = GetDestinationFilePath(webResponse, requestArgs.DestinationFilePath);

                HandleResponseStream(webResponse, (stream, progress, length) =>
                {
                    // File.OpenWrite does not truncate an existing file, so deleting it first
                    // stops bytes of an older, longer file from remaining after the new content. A
                    // failed delete is only logged, and the write still goes ahead.
                    VerifyDestinationFileNotExists(filePath);
                    using (FileStream fileStream = File.OpenWrite(filePath))
                    {
                        CopyFromStreamWithProgress(progress, length, stream, fileStream, requestArgs.OperationHandle, 2048);
                    }

                    // Completes the sub-range unless canceled, because with an unknown length the
                    // copy only ever reports 0.5.
                    if (!requestArgs.OperationHandle.IsCanceled)
                    {
                        requestArgs.OperationHandle.ReportProgress(1);
                    }
                });

                return filePath;
            }
            finally
            {
                requestArgs.OperationSubRange.SafeDispose(false);
                requestArgs.OperationSubRange = null;
            }
        }

        /// <summary>
        /// Keeps the caller's directory and base name but takes the extension from the server's
        /// file name when all three parts exist and the extensions differ, ignoring case. Example:
        /// report.pdf in directory dl with server name data.xlsx becomes report.xlsx in dl, while a
        /// destination without an extension stays unchanged.
        /// </summary>
        private static string GetDestinationFilePath(WebResponse webResponse, string filePath)
        {
            string fileNameFromResponse = GetFileNameFromResponse(webResponse);
            if (!fileNameFromResponse.IsNullOrEmpty())
            {
                string directoryNameFromPath = Path.GetDirectoryName(filePath);
                string fileExtensionFromPath = Path.GetExtension(filePath);
                string fileExtensionFromResponse = Path.GetExtension(fileNameFromResponse);

                if (!directoryNameFromPath.IsNullOrEmpty() &&
                    !fileExtensionFromPath.IsNullOrEmpty() &&
                    !fileExtensionFromResponse.IsNullOrEmpty() &&
                    !fileExtensionFromPath.Equals(fileExtensionFromResponse, StringComparison.OrdinalIgnoreCase))
                {
                    _log.Info("Online file extension is different from destination path, changing destination path.");
                    filePath = Path.Combine(
                        directoryNameFromPath,
                        Path.GetFileNameWithoutExtension(filePath) + fileExtensionFromResponse);
                }
            }
            return filePath;
        }

        /// <summary>
        /// Matches only the form attachment; followed by one whitespace character and
        /// filename="...". It takes the text up to the first closing quote and passes it through
        /// Rfc3986.Decode. Any other header form, or no header, gives null, and the destination
        /// path then stays as given.
        /// </summary>
        private static string GetFileNameFromResponse(WebResponse webResponse)
        {
            if (webResponse.Headers.AllKeys.Contains("Content-Disposition"))
            {
                Match matchContentDispositionHeader = Regex.Match(webResponse.Headers["Content-Disposition"], "attachment;\\sfilename=\"(?<FILENAME>.+?)\"");
                if (matchContentDispositionHeader.Success)
                {
                    return Rfc3986.Decode(matchContentDispositionHeader.Groups["FILENAME"].Value);
                }
            }

            return null;
        }

        private static void VerifyDestinationFileNotExists(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Destination already exists, failed to remove file: {0}", ex, filePath);
            }
        }

        /// <summary>
        /// Reads the whole body into memory and decodes it with a StreamReader, which uses UTF-8
        /// unless a byte order mark says otherwise. It releases the response sub-range in finally,
        /// including when HandleResponseError calls it for an error body.
        /// </summary>
        private static string ReadStringFromResponse(WebResponse webResponse, AsyncRequestArgs requestArgs)
        {
            try
            {
                string responseString = null;

                HandleResponseStream(webResponse, (stream, progress, length) =>
                {
                    using (MemoryStream memStream = new System.IO.MemoryStream())
                    {
                        using (StreamReader reader = new StreamReader(memStream))
                        {
                            CopyFromStreamWithProgress(progress, length, stream, memStream, requestArgs.OperationHandle, 1024);
                            // Rewinds after copying so the reader starts at the first byte.
                            memStream.Position = 0;

                            responseString = reader.ReadToEnd();
                        }
                    }

                    if (!requestArgs.OperationHandle.IsCanceled)
                    {
                        requestArgs.OperationHandle.ReportProgress(1);
                    }
                });

                return responseString;
            }
            finally
            {
                requestArgs.OperationSubRange.SafeDispose(false);
                requestArgs.OperationSubRange = null;
            }
        }

        /// <summary>
        /// Progress is measured on the ProgressStream beneath any decompression, so it counts bytes
        /// taken from the network against ContentLength; for gzip both are compressed sizes.
        /// Example: 2048 of 4096 bytes read reports 0.5. A ContentLength of 0 or -1 (unknown)
        /// reports a fixed 0.5 after every chunk.
        /// </summary>
        private static void CopyFromStreamWithProgress(
            ProgressStream progress,
            long length,
            Stream fromStream,
            Stream toStream,
            IOperationHandle operationHandle,
            int bufferSize = 1024)
        {
            byte[] buffer = new byte[bufferSize];

            int bytesRead;
            while ((bytesRead = ReadFromStreamToBuffer(fromStream, buffer)) > 0)
            {
                toStream.Write(buffer, 0, bytesRead);
                operationHandle.ReportProgress(length > 0 ? (double)progress.BytesRead / length : 0.5);
            }
        }

        private static int ReadFromStreamToBuffer(Stream fromStream, byte[] buffer)
        {
            return fromStream.Read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Parses JSON straight from the possibly decompressed stream, so no progress is reported
        /// while reading, only 1 at the end unless canceled.
        /// </summary>
        private static JsonObject ReadJsonFromResponse(WebResponse webResponse, AsyncRequestArgs requestArgs)
        {
            try
            {
                JsonObject responseJson = null;

                HandleResponseStream(webResponse, (stream, progress, length) =>
                {
                    responseJson = JsonObject.Deserialize(stream);
                    if (!requestArgs.OperationHandle.IsCanceled)
                    {
                        requestArgs.OperationHandle.ReportProgress(1);
                    }
                });

                return responseJson;
            }
            finally
            {
                requestArgs.OperationSubRange.SafeDispose(false);
                requestArgs.OperationSubRange = null;
            }
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are dropped from builds that do
        /// not define DEBUG. The stack trace in the warning shows which call produced the large
        /// buffer.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void CheckSize(long size)
        {
            if (size > 85000) // object size > 85000 bytes will go to the LOH
            {
                _log.WarnFormat("Large object heap hit in rest api call [Size: {0}]: {1}", size, new System.Diagnostics.StackTrace());
            }
        }

        /// <summary>
        /// Shared by the three readers. It checks for a redirect before opening the body, then
        /// passes the handler the stream to read, the ProgressStream that counts raw bytes, and the
        /// declared ContentLength. Only a Content-Encoding of exactly gzip is decompressed. The
        /// streams are disposed when the handler returns, so handlers must finish reading inside
        /// the call.
        /// </summary>
        private static void HandleResponseStream(WebResponse response, Action<Stream, ProgressStream, long> handleStream)
        {
            ArgChecker.AssertArgNotNull(response, "response");

            HandleRedirect(response);

            if (response.Headers["Content-Encoding"] != null && response.Headers["Content-Encoding"] == "gzip")
            {
                using (Stream webResponseStream = response.GetResponseStream())
                using (ProgressStream progressStream = new ProgressStream(webResponseStream))
                using (GZipStream gzipStream = new GZipStream(progressStream, CompressionMode.Decompress))
                {
                    handleStream(gzipStream, progressStream, response.ContentLength);
                }
            }
            else
            {
                using (Stream webResponseStream = response.GetResponseStream())
                using (ProgressStream progressStream = new ProgressStream(webResponseStream))
                {
                    handleStream(progressStream, progressStream, response.ContentLength);
                }
            }
        }

        /// <summary>
        /// Reached for 301, 302 or 307 only when the request did not follow redirects itself, since
        /// HttpWebRequest follows them by default. The RedirectException carries the original
        /// response URI and the parsed location, which is null when Location cannot be parsed.
        /// Thrown while reading a normal response, it propagates to OnGetResponseCompleted and on
        /// to HandleResponseError.
        /// </summary>
        private static void HandleRedirect(WebResponse response)
        {
            if (response is HttpWebResponse)
            {
                // It is a http web request and might result in a redirect if so wanted.
                // Check for redirect codes and throw a redirect exception for external handling
                HttpWebResponse httpWebResponse = response as HttpWebResponse;
                if (httpWebResponse.StatusCode == HttpStatusCode.Found ||
                    httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently ||
                    httpWebResponse.StatusCode == HttpStatusCode.TemporaryRedirect)
                {
                    Uri redirectUri;
                    string redirectLocation = httpWebResponse.Headers[HttpResponseHeader.Location];
                    if (!Uri.TryCreate(redirectLocation, UriKind.RelativeOrAbsolute, out redirectUri))
                    {
                        _log.ErrorFormat("Location on redirect response could not be parsed into Uri. Location: {0}", redirectLocation);
                    }

                    throw new RedirectException(response.ResponseUri, redirectUri);
                }
            }
        }

        /// <summary>
        /// Per-request state passed as AsyncState to every callback; each public method sets
        /// exactly one of the string, JSON and file callbacks.
        /// </summary>
        private sealed class AsyncRequestArgs
        {
            public AsyncRequestArgs(IOperationHandle operationHandle)
            {
                // Captured on the caller's thread so that later callbacks, on pool or timer
                // threads, can restore the caller's logging context.
                NDC = Logging.NDC.Current;
                // A missing handle is replaced by a shared dummy, so the pipeline never checks
                // OperationHandle for null.
                OperationHandle = operationHandle ?? OperationHandleDummy.Instance;
            }

            public WebRequest HttpRequest { get; set; }

            public string DestinationFilePath { get; set; }

            public Action<string> StringCallback { get; set; }

            public Action<string> FileCallback { get; set; }

            public Action<JsonObject> JsonCallback { get; set; }

            public Action<Exception, string> ErrorCallback { get; set; }

            public Func<WebResponse, bool> ValidateCallback { get; set; }

            public IOperationHandle OperationHandle { get; private set; }

            /// <summary>
            /// Holds the active progress sub-range; whichever stage finishes with it disposes it
            /// and sets this to null.
            /// </summary>
            public IDisposable OperationSubRange { get; set; }

            public byte[] Body { get; set; }

            public MultiPartsData RequestMultiPartsBody { get; set; }

            public string NDC { get; private set; }

            public Timer TimeoutTimer { get; set; }

            /// <summary>
            /// The query string is left out of log lines.
            /// </summary>
            public override string ToString()
            {
                return $"HttpRequest: {HttpRequest.RequestUri.GetUrlWithoutQuery()}";
            }
        }
    }
}
