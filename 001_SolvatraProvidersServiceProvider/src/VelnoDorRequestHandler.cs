/*
 * Wraps the VelnoDor REST service behind OAuth-signed HTTP calls that return parsed XML. The
 * static methods run sign-in in order: GetRequestToken gets a request token pair,
 * GetAuthorizationUrl or AuthorizeToken approves it, and GetAccessToken trades it for the access
 * pair the constructor needs. An instance signs each API call with the consumer key, consumer
 * secret and that access pair, and builds paths under the service URL plus the API version. The
 * overridden request methods send web failures through one mapping to readable exceptions, and the
 * XML-returning overrides also hand each call to RetryHandler.RetryFunc. A static cache maps
 * avatar URLs to downloaded temp files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Linq;
using System.Net;
using System.Web;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Utilities.Network;

namespace Solvatra.Providers.ServiceProviders.VelnoDor
{
    /// <summary>
    /// Sets its OAuth and RequestTimeout base properties in the constructor, and overrides the base
    /// request methods so every call made through them is logged, error-mapped and, for XML
    /// results, retried.
    /// </summary>
    public class VelnoDorRequestHandler : RestCallHelper.RestCallHandler
    {
        /// <summary>
        /// Used for every OAuth signature in this class, both in the static token calls and in the
        /// instance OAuth properties.
        /// </summary>
        private const RestCallHelper.OAuthBase.SignatureTypes signatureType = RestCallHelper.OAuthBase.SignatureTypes.HMACSHA1;
        /// <summary>
        /// Appended to ServiceUrl in the constructor, so every instance API path starts at the
        /// service URL plus this version segment.
        /// </summary>
        private const string apiVersion = "/rest/v3.0";
		/// <summary>
		/// Key read from the form-style token responses; both this and the secret key must be
		/// present or sign-in is rejected.
		/// </summary>
		private const string oauthToken = "oauth_token";
		private const string oauthTokenSecret = "oauth_token_secret";
        private readonly string apiBaseUrl;
        /// <summary>
        /// Static, so it is shared by all instances for the life of the process; entries are never
        /// removed, and each value is a temp file path.
        /// </summary>
        private static readonly System.Collections.Generic.SortedDictionary<string, string> ID_USER_AVATAR_MAP = new System.Collections.Generic.SortedDictionary<string, string>();

        #region Settings

        /// <summary>
        /// Read from settings on every access, with a fixed default when the setting is null or
        /// empty.
        /// </summary>
        private static string ConsumerKey
        {
            get
            {
                string key = Properties.Settings.Default.ConsumerKey;
                if (string.IsNullOrEmpty(key))
                {
                    key = "YOUR_CONSUMER_KEY";
                }
                return key;
            }
        }

        /// <summary>
        /// Same fallback rule as ConsumerKey: an empty setting yields the built-in default.
        /// </summary>
        private static string ConsumerSecret
        {
            get
            {
                string secret = Properties.Settings.Default.ConsumerSecret;
                if (string.IsNullOrEmpty(secret))
                {
                    secret = "YOUR_CONSUMER_SECRET";
                }
                return secret;
            }
        }

        /// <summary>
        /// Root of both the OAuth endpoints and the versioned API base; an empty setting falls back
        /// to the built-in default.
        /// </summary>
        private static string ServiceUrl
        {
            get
            {
                string url = Properties.Settings.Default.ServiceUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = "https://service.example";
                }
                return url;
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// First step of sign-in; its outputs feed GetAuthorizationUrl, AuthorizeToken and
        /// GetAccessToken.
        /// </summary>
        public static void GetRequestToken(out string requestToken, out string requestTokenSecret)
        {
            WebRequest request = RestCallHelper.CreateRequest("{0}/rest/oauth/request_token", ServiceUrl);
            // Signed with the consumer key and secret only, since no token exists yet at this
            // step.
            RestCallHelper.AddOAuth(ref request, ConsumerKey, ConsumerSecret, signatureType);

            SolvaTra.Common.Log.LoggerManager.Logger.Debug("GetRequestToken:{0}", request.RequestUri);

            string response;
            try
            {
                response = RestCallHelper.GetResponse(request, null);
            }
            catch (WebException exc)
            {
                // The WebException is turned into a message drawn from the response body when
                // there is one, and kept as the inner exception.
                var s = GetException(exc);
                throw new SolvaTra.Common.Exceptions.SolvaTraException(s, exc);
            }

            // The response is form-encoded, e.g. oauth_token=a&oauth_token_secret=b gives a and b;
            // if either key is missing the caller is asked to sign in again.
            Dictionary<string, string> parameters = RestCallHelper.ParseHttpResponseParameters(response);
            if (!parameters.ContainsKey(oauthToken) || !parameters.ContainsKey(oauthTokenSecret))
            {
                throw new ApplicationException("Please attempt to sign in again. If the error persists, please contact VelnoDor Support");
            }
            requestToken = parameters[oauthToken];
            requestTokenSecret = parameters[oauthTokenSecret];
        }

        public static string GetAuthorizationUrl(string requestToken)
        {
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNullOrEmpty(requestToken, "requestToken");
            // The token is appended as it is, with no encoding, to the authorize path of the
            // service URL.
            return ServiceUrl + "/rest/oauth/authorize/?oauth_token=" + requestToken;
        }

        /// <summary>
        /// Approves the request token directly with the user's credentials instead of a browser
        /// visit; it must run after GetRequestToken and before GetAccessToken.
        /// </summary>
        public static void AuthorizeToken(string userName, string hashedPassword, string requestToken, string requestTokenSecret)
        {
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNullOrEmpty(userName, "userName");
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNullOrEmpty(hashedPassword, "hashedPassword");
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNullOrEmpty(requestToken, "requestToken");
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNullOrEmpty(requestTokenSecret, "requestTokenSecret");

            WebRequest request = RestCallHelper.CreateRequest("{0}/rest/api/authorize", ServiceUrl);
            request.Method = "POST";
            // Signed with both the consumer pair and the request token pair, unlike the first
            // step.
            RestCallHelper.AddOAuth(ref request, ConsumerKey, ConsumerSecret, requestToken, requestTokenSecret, signatureType);


            SolvaTra.Common.Log.LoggerManager.Logger.Debug("AuthorizeToken:{0}", request.RequestUri);

            // The token is sent both in the OAuth signature and as a form field next to the
            // credentials.
            var parameters = new Dictionary<string, string>();
            parameters.Add("username", userName);
            parameters.Add("password", hashedPassword);
            parameters.Add("token", requestToken);
            string requestBody = RestCallHelper.JoinHttpParameters(parameters);
            RestCallHelper.AddRequestBody(ref request, requestBody, "application/x-www-form-urlencoded", null);


            string responseBody;
            try
            {
                responseBody = RestCallHelper.GetResponse(request, null);
            }
            catch (WebException exc)
            {
                var s = GetException(exc);
                throw new SolvaTra.Common.Exceptions.SolvaTraException(s, exc);
            }
            // Success is an exact string match, so any other body, even one differing only in
            // spacing, counts as bad credentials and is quoted in the message.
            if (responseBody != "<success />")
            {
                throw new SolvaTra.Common.Exceptions.SolvaTraException(string.Format("Invalid username or password ({0})", responseBody));
            }
        }

        /// <summary>
        /// Last sign-in step: the approved request pair, signed in, is traded for the access pair
        /// that the constructor takes.
        /// </summary>
        public static void GetAccessToken(string requestToken, string requestTokenSecret, out string accessToken, out string accessTokenSecret)
        {
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNullOrEmpty(requestToken, "requestToken");
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNullOrEmpty(requestTokenSecret, "requestTokenSecret");

            WebRequest request = RestCallHelper.CreateRequest("{0}/rest/oauth/access_token", ServiceUrl);
            RestCallHelper.AddOAuth(ref request, ConsumerKey, ConsumerSecret, requestToken, requestTokenSecret, signatureType);

            SolvaTra.Common.Log.LoggerManager.Logger.Debug("GetAccessToken:{0}", request.RequestUri);

            string response;
            try
            {
                response = RestCallHelper.GetResponse(request, null);
            }
            catch (WebException exc)
            {
                var s = GetException(exc);
                throw new SolvaTra.Common.Exceptions.SolvaTraException(s, exc);
            }

            // Parsed and checked the same way as GetRequestToken, so a response missing either key
            // means sign-in must start again.
            Dictionary<string, string> parameters = RestCallHelper.ParseHttpResponseParameters(response);
            if (!parameters.ContainsKey(oauthToken) || !parameters.ContainsKey(oauthTokenSecret))
            {
                throw new ApplicationException("Please attempt to sign in again. If the error persists, please contact VelnoDor Support");
            }
            accessToken = parameters[oauthToken];
            accessTokenSecret = parameters[oauthTokenSecret];
        }

        /// <summary>
        /// Returns a local file path for an avatar URL, downloading it once per URL; a null URL
        /// throws from the sorted dictionary lookup.
        /// </summary>
        public static string GetAvatar(string avatarUrl)
        {
            // This lookup runs without the lock; only the insert below is locked.
            if(ID_USER_AVATAR_MAP.ContainsKey(avatarUrl))
            {
                return ID_USER_AVATAR_MAP[avatarUrl];
            }
            else
            {
                WebRequest request = RestCallHelper.CreateRequest(avatarUrl);
                byte[] file;
                // The whole image is read into memory before it is written to disk.
                file = RestCallHelper.GetResponseBytes(request, null);

                String fileName = "";
                // Each miss gets a new temp path with a .jpg extension, whatever the image format.
                fileName = SolvaTra.Common.Utilities.TempFileHandler.GetTempFilePath(".jpg");
                System.IO.File.WriteAllBytes(fileName, file);
                // If two callers miss at once, each downloads and writes its own file; only the
                // first path is stored, but each caller returns the path it wrote.
                lock (ID_USER_AVATAR_MAP)
                {
                    if (!(ID_USER_AVATAR_MAP.ContainsKey(avatarUrl)))
                        ID_USER_AVATAR_MAP.Add(avatarUrl, fileName);
                }

                return fileName;
            }
        }

        #endregion

        /// <summary>
        /// The access pair comes from GetAccessToken; both must be non-empty or the argument checks
        /// throw.
        /// </summary>
        public VelnoDorRequestHandler(string accessToken, string accessTokenSecret)
        {
            // Built before the argument checks, from the settings-backed ServiceUrl and the
            // version, e.g. the service URL followed by /rest/v3.0.
            this.apiBaseUrl = string.Format("{0}{1}", ServiceUrl, apiVersion);

            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNullOrEmpty(accessToken, "accessToken");
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNullOrEmpty(accessTokenSecret, "accessTokenSecret");
            this.OAuth = new OAuthProperties(ConsumerKey, ConsumerSecret, accessToken, accessTokenSecret, signatureType);
            // The timeout comes from settings on each construction, so a change applies to new
            // instances only.
            this.RequestTimeout = Properties.Settings.Default.RequestTimeout;
        }

        #region Exposed VelnoDor API methods
        /// <summary>
        /// Never throws: any failure, network or parse, logs a warning and returns local time with
        /// fromServer set to false.
        /// </summary>
        public DateTime GetServerTime(out bool fromServer)
        {
            try
            {
                XElement doc = GetXResponse("{0}/date", this.apiBaseUrl);
                fromServer = true;
                // The root element's text is parsed with DateTime.Parse, which uses the current
                // culture's rules.
                return DateTime.Parse(doc.Value);
            }
            catch (Exception ex)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Warn("GetServerTime Failed in CD", ex);
                fromServer = false;
                return DateTime.Now;
            }
        }

        public XElement MoveFolder(string folderId, string spaceId, string parentId, string newSpaceId)
        {
            return GetXResponse("{0}/folders/{1}/{2}/parent/{3}/space/{4}", this.apiBaseUrl, folderId, spaceId, parentId, newSpaceId);
        }

        public XElement MoveFile(string fileId, string spaceId, string folderId, string newSpaceId)
        {
            return GetXResponse("{0}/files/{1}/{2}/folder/{3}/space/{4}", this.apiBaseUrl, fileId, spaceId, folderId, newSpaceId);
        }

        public XElement GetCompanies()
        {
            return GetXResponse("{0}/companies", this.apiBaseUrl);
        }

        public IEnumerable<XElement> GetSpaces()
        {
            XElement doc = GetXResponse("{0}/spaces/", this.apiBaseUrl);
            // Only direct children named space are returned; other children of the root are
            // ignored.
            return doc.Elements("space");
        }

        public XElement Search(string searchTerm)
        {
            // The search term is RFC 3986 encoded before it goes into the query string.
            return GetXResponse("{0}/search/?q={1}", this.apiBaseUrl, RestCallHelper.Rfc3986.Encode(searchTerm));
        }

        public XElement GetSpace(string spaceId)
        {
            return GetXResponse("{0}/spaces/{1}", this.apiBaseUrl, spaceId);
        }

        public IEnumerable<XElement> GetFolders(string spaceId)
        {
            XElement doc = GetXResponse("{0}/folders/{1}/", this.apiBaseUrl, spaceId);
            return doc.Elements("folder");
        }

        public XElement GetLocks(string fileId, string spaceId)
        {
            return GetXResponse("{0}/locks/{1}/{2}", this.apiBaseUrl, fileId, spaceId);
        }

        public void AddSharedLock(string fileId, string spaceId, int timeoutSeconds)
        {
            // Uses the plain GetResponse overload, so the result is not parsed as XML and is
            // discarded; the timeout goes in the query string as whole seconds.
            GetResponse(new Uri(String.Format("{0}/locks/{1}/space/{2}/?timeout={3}", this.apiBaseUrl, fileId, spaceId,timeoutSeconds)));
        }

        public void ReleaseSharedLock(string fileId, string spaceId)
        {
            GetResponse(new Uri(String.Format("{0}/locks/{1}/delete/{2}", this.apiBaseUrl, fileId, spaceId)));
        }

        public XElement CreateFolder(string spaceId, string parentFolder, string folderName)
        {
            // Path order is parent folder, encoded name, then space, e.g.
            // folders/p1/name/My%20Docs/s1/; only the name is encoded.
            return GetXResponse("{0}/folders/{1}/name/{2}/{3}/", this.apiBaseUrl, parentFolder, RestCallHelper.Rfc3986.Encode(folderName), spaceId);
        }

        public XElement DeleteFolder(string folderId, string spaceId)
        {
            // Passes DELETE as the HTTP method, while most other calls here use the base default
            // method.
            return GetXResponse(new Uri(String.Format("{0}/folders/{1}/{2}/", this.apiBaseUrl, folderId, spaceId)), "DELETE");
        }

        /// <summary>
        /// Returns null when the response has no baseObject child, so callers must handle null as
        /// well as an empty sequence.
        /// </summary>
        public IEnumerable<XElement> GetFiles(string folderId, string spaceId)
        {
            XElement doc = GetXResponse("{0}/files/{1}/{2}", this.apiBaseUrl, folderId, spaceId);
            if (doc.Element("baseObject") == null)
            {
                return null;
            }
            // Files are read from a files child of the root, not from the root itself.
            return SolvaTra.Common.Utilities.XmlUtilities.GetElement(doc, "files").Elements("file");
        }

        public XElement GetFile(string fileId, string spaceId, bool includeComments)
        {
            // bool.ToString gives True or False, so ToLower sends true or false.
            return GetXResponse("{0}/file/{1}/{2}/?includeComments={3}", this.apiBaseUrl, fileId, spaceId, includeComments.ToString().ToLower());
        }

        /// <summary>
        /// Takes the space first but puts the file id first in the path, like the other file calls.
        /// </summary>
        public XElement DeleteFile(string spaceId, string fileId)
        {
            return GetXResponse("{0}/file/{1}/delete/{2}", this.apiBaseUrl, fileId, spaceId);
        }

        public void DownloadFile(string fileId, string spaceId, Stream tempFile)
        {
            try
            {
                // The whole file is buffered in memory, then written at the stream's current
                // position; the stream is not rewound or closed here.
                byte[] responseBytes = GetResponseBytes("{0}/files/{1}/{2}/download", this.apiBaseUrl, fileId, spaceId);
                tempFile.Write(responseBytes, 0, responseBytes.Length);
            }
            catch (Exception ex)
            {
                // Any failure, including a write to the stream, is logged and rethrown as an
                // ApplicationException that carries the original.
                SolvaTra.Common.Log.LoggerManager.Logger.Warn("Download File Exception" + Environment.NewLine + ex, new object[0]);
                throw new ApplicationException("Download file failed..." + ex.Message, ex);
            }
        }

        /// <summary>
        /// New uploads go to the files collection path; UploadFileInternal adds the New status
        /// part.
        /// </summary>
        public XElement UploadFile(string spaceId, string folderId, string fileName, string status, string description, byte[] file, string mimeType)
        {
            Uri requestUri = new Uri(string.Format("{0}/files/", this.apiBaseUrl));
            return UploadFileInternal(requestUri, spaceId, folderId, status, description, fileName, mimeType, file, false);
        }

        /// <summary>
        /// Updates target the file's own path and add the Existing status and replaceContent parts
        /// to the body.
        /// </summary>
        public XElement UpdateFile(string fileId, string spaceId, string folderId, string fileName, string status, string description, byte[] file, string mimeType)
        {
            Uri requestUri = new Uri(string.Format("{0}/files/{1}", this.apiBaseUrl, fileId));
            return UploadFileInternal(requestUri, spaceId, folderId, status, description, fileName, mimeType, file, true);
        }

        public XElement GetFolder(string folderId, string spaceId)
        {
            return GetXResponse("{0}/folders/{1}/{2}", this.apiBaseUrl, folderId, spaceId);
        }

        public XElement GetFavorites()
        {
            return GetXResponse("{0}/favorites/", this.apiBaseUrl);
        }

        public XElement GetLastViewed()
        {
            return GetXResponse("{0}/lastViewed/", this.apiBaseUrl);
        }

        public XElement GetUserDetails()
        {
            return GetXResponse("{0}/logindetails/", this.apiBaseUrl);
        }

        /// <summary>
        /// With a user id this reads another user's details; without one the logindetails path
        /// returns the signed-in user.
        /// </summary>
        public XElement GetUserDetails(string userId)
        {
            return GetXResponse("{0}/username/{1}/", this.apiBaseUrl, userId);
        }

        /// <summary>
        /// Sends the comment as a form-encoded POST with HTML comments switched on and the two
        /// notify flags as lower-case true or false.
        /// </summary>
        public XElement AddComment(string spaceId, string fileId, string message, bool notifyAll, bool notifyMe)
        {
            string requestBody;
            var parameters = new Dictionary<string, string>();
            parameters.Add("cdspace", spaceId);
            parameters.Add("htmlComment", "true");
            // The message is RFC 3986 encoded before it is joined into the form body.
            parameters.Add("message", SolvaTra.Common.Utilities.RestCallHelper.Rfc3986.Encode(message));
            parameters.Add("notifyAll", notifyAll.ToString().ToLower());
            parameters.Add("notifyMe", notifyMe.ToString().ToLower());
            requestBody = RestCallHelper.JoinHttpParameters(parameters);

            return GetXResponse(new Uri(String.Format("{0}/comments/{1}", this.apiBaseUrl, fileId)), "POST", requestBody, "application/x-www-form-urlencoded");
        }

        public XElement GetSubscribers(string spaceId, string fileId)
        {
            return GetXResponse("{0}/subscribers/{1}/{2}", this.apiBaseUrl, fileId, spaceId);
        }

        public XElement GetSpaceMembers(string spaceId)
        {
            return GetXResponse("{0}/space/members/{1}", this.apiBaseUrl, spaceId);
        }


        public XElement AddSubscribers(string spaceId, string fileId, string[] subscriberIds)
        {
            StringBuilder parameters = new StringBuilder();
            // The HTTP verb is passed as a method query parameter, and ids go in indexed pairs,
            // e.g. ids u1 and u2 give &subscribers[0][userId]=u1&subscribers[1][userId]=u2; ids
            // are not encoded.
            parameters.AppendFormat("{0}/subscribers/{1}/space/{2}?method=post", this.apiBaseUrl, fileId, spaceId);
            // An empty array sends only the method parameter; a null array throws here.
            for (int i = 0; i < subscriberIds.Length; i++)
            {
                parameters.AppendFormat("&subscribers[{0}][userId]={1}", i, subscriberIds[i]);
            }

            return GetXResponse(parameters.ToString());
        }

        public XElement RemoveSubscribers(string spaceId, string fileId, string[] subscriberIds)
        {
            StringBuilder parameters = new StringBuilder();
            // Same query layout as AddSubscribers, with method=delete.
            parameters.AppendFormat("{0}/subscribers/{1}/space/{2}?method=delete", this.apiBaseUrl, fileId, spaceId);
            for (int i = 0; i < subscriberIds.Length; i++)
            {
                parameters.AppendFormat("&subscribers[{0}][userId]={1}", i, subscriberIds[i]);
            }

            return GetXResponse(parameters.ToString());
        }

        public XElement AddToFavorites(string fileId, string spaceId)
        {
            // The verb travels as a method query parameter rather than as the HTTP method.
            return GetXResponse("{0}/favorites/{1}/{2}?method=PUT", this.apiBaseUrl, fileId, spaceId);
        }

        public XElement RemoveFromFavorites(string fileId, string spaceId)
        {
            return GetXResponse("{0}/favorites/{1}/{2}?method=DELETE", this.apiBaseUrl, fileId, spaceId);
        }

        #endregion

        #region Base request calls
        /// <summary>
        /// Each XML-returning override wraps the logged, error-mapped GetResponse in the retry
        /// helper, so a call can be sent more than once.
        /// </summary>
        protected override XElement GetXResponse(Uri requestUri, string method, byte[] body, string contentType)
        {
            return GetXResponseWithRetry(() => GetResponse(requestUri, method, body, contentType));
        }

        protected override XElement GetXResponse(Uri requestUri, string method, string body, string contentType)
        {
            return GetXResponseWithRetry(() => GetResponse(requestUri, method, body, contentType));
        }

        /// <summary>
        /// Each string-returning override sends base.GetResponse through LogAndCatchWebException,
        /// which logs the URI and maps any WebException.
        /// </summary>
        protected override string GetResponse(Uri requestUri, string method, byte[] body, string contentType)
        {
            return LogAndCatchWebException(requestUri, () => base.GetResponse(requestUri, method, body, contentType));
        }

        protected override string GetResponse(Uri requestUri, string method, string body, string contentType)
        {
            return LogAndCatchWebException(requestUri, () => base.GetResponse(requestUri, method, body, contentType));
        }

        /// <summary>
        /// Logs the URI at debug level, runs the request, and converts any WebException; other
        /// exceptions pass through unchanged.
        /// </summary>
        private static string LogAndCatchWebException(Uri requestUri, Func<string> getResponseFunc)
        {
            try
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Debug("{0}", requestUri);
                return getResponseFunc.Invoke();
            }
            catch (WebException exc)
            {
                // A failed name lookup with no response becomes SolvaTraOfflineException, which
                // the retry error test rethrows so it is not retried.
                if (exc.Status == System.Net.WebExceptionStatus.NameResolutionFailure && exc.Response == null)
                {
                    throw new SolvaTra.Common.Exceptions.SolvaTraOfflineException(@"It looks like you're not connected to the Internet. To use VelnoDor you must be connected to the Internet.", exc);
                }
                else
                {
                    // Every other web failure becomes an ApplicationException whose message is the
                    // server's error text when GetException can read one.
                    string e = GetException(exc);
                    throw new ApplicationException(e, exc);
                }
            }
        }

        /// <summary>
        /// Builds a readable message from a WebException; e.g. a body of &lt;r&gt;&lt;error&gt;Not
        /// found&lt;/error&gt;&lt;/r&gt; gives Not found, a plain text body is returned as it is,
        /// and no body gives WebException plus the exception message.
        /// </summary>
        private static string GetException(WebException exc)
        {
            string responseData;
            string exception = "WebException: " + exc.Message;
            if (exc.Response != null)
            {
                // The response stream is read to the end and both stream and reader are disposed,
                // so the body can be read only once here.
                using (Stream stream = exc.Response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        responseData = reader.ReadToEnd();
                    }
                }
            }
            else
            {
                responseData = String.Empty;
            }

            SolvaTra.Common.Log.LoggerManager.Logger.Warn("{0} {1}", responseData, exc);

            // A non-empty body replaces the default message, so the original exception text is
            // dropped from the message.
            if (!String.IsNullOrEmpty(responseData))
            {
                exception = responseData;
                try
                {
                    // Bodies that are not XML throw here and are ignored, leaving the raw body as
                    // the message.
                    XElement doc = XElement.Parse(responseData);
                    if (doc.Element("error") != null)
                    {
                        exception = SolvaTra.Common.Utilities.XmlUtilities.GetElementVal(doc, "error");
                    }
                }
                catch { }
            }
            return exception;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Gives RetryHandler.RetryFunc five attempts with a 500 ms back-off, then parses the final
        /// response as XML.
        /// </summary>
        private static XElement GetXResponseWithRetry(Func<string> getResponseFunc)
        {
            const int MaxAttempts = 5;
            const int BackOffMilliseconds = 500;

            // Returns true, and logs, only for a null or empty response, flagging that response as
            // a bad result.
            Func<string, bool> fnResultTest = (response) =>
            {
                if (string.IsNullOrEmpty(response))
                {
                    SolvaTra.Common.Log.LoggerManager.Logger.Warn("Response was empty (null value)", new object[0]);
                    return true;
                }
                else
                {
                    return false;
                }

            };

            // Offline errors and user cancellation are thrown from inside the test; every other
            // exception returns true.
            Func<Exception, bool> fnErrorTest = (ex) =>
            {
                if (ex is SolvaTra.Common.Exceptions.SolvaTraOfflineException)
                {
                    throw ex;
                }
                if (ex.InnerException != null)
                {
                    if (ex.InnerException is WebException)
                    {
                        // Checks the message built by GetException: it contains the phrase only
                        // when no response body replaced the default text, e.g. WebException plus
                        // an aborted-request message.
                        if (ex.Message.Contains(@"The request was aborted"))
                        {
                            throw new ApplicationException(@"The task has been cancelled by the user.", ex);
                        }
                    }
                }
                return true;
            };

            var response = SolvaTra.Common.Utilities.RetryHandler.RetryFunc(getResponseFunc, MaxAttempts, fnResultTest, TimeSpan.FromMilliseconds(BackOffMilliseconds), fnErrorTest);
            // Still empty after the retries means failure, reported with a generic try-again
            // message.
            if (string.IsNullOrEmpty(response))
            {
                throw new ApplicationException("Server response is blank or failed to load. Please try again later.");
            }
            // A non-empty response that is not valid XML throws from XElement.Parse.
            return XElement.Parse(response);
        }

        /// <summary>
        /// Builds a multipart body by hand: text parts are UTF-8 encoded, then the raw file bytes
        /// and the closing boundary follow, and the whole body is sent with PUT.
        /// </summary>
        private XElement UploadFileInternal(Uri requestUri, string spaceId, string folderId, string status, string description, string fileName, string mimeType, byte[] file, bool modifyExisting)
        {
            // Build request body: initial form name/value pairs.
            StringBuilder fieldData = new StringBuilder();
            // Each part starts with the shared boundary marker, so the same boundary must also be
            // used in the content type sent below.
            fieldData.AppendFormat(SolvaTra.Common.Utilities.RestCallHelper.BoundaryMarker, SolvaTra.Common.Utilities.RestCallHelper.Boundary).AppendLine();
            fieldData.AppendLine(@"Content-Disposition: form-data; name=""requestBody""");
            fieldData.AppendLine();
            // The requestBody part marks whether the upload is new or replaces an existing file.
            if (modifyExisting)
            {
                fieldData.AppendLine(@"<x><status>Existing</status></x>");
            }
            else
            {
                fieldData.AppendLine(@"<x><status>New</status></x>");
            }
            fieldData.AppendFormat(SolvaTra.Common.Utilities.RestCallHelper.BoundaryMarker, SolvaTra.Common.Utilities.RestCallHelper.Boundary).AppendLine();
            fieldData.AppendLine(@"Content-Disposition: form-data; name=""messagebody""");
            fieldData.AppendLine();
            // The part named messagebody carries the space id, messageTitle carries the
            // description and messageheader carries the status.
            fieldData.AppendLine(spaceId);
            fieldData.AppendFormat(SolvaTra.Common.Utilities.RestCallHelper.BoundaryMarker, SolvaTra.Common.Utilities.RestCallHelper.Boundary).AppendLine();
            fieldData.AppendLine(@"Content-Disposition: form-data; name=""folderId""");
            fieldData.AppendLine();
            fieldData.AppendLine(folderId);
            fieldData.AppendFormat(SolvaTra.Common.Utilities.RestCallHelper.BoundaryMarker, SolvaTra.Common.Utilities.RestCallHelper.Boundary).AppendLine();
            fieldData.AppendLine(@"Content-Disposition: form-data; name=""messageTitle""");
            fieldData.AppendLine();
            fieldData.AppendLine(description);
            fieldData.AppendFormat(SolvaTra.Common.Utilities.RestCallHelper.BoundaryMarker, SolvaTra.Common.Utilities.RestCallHelper.Boundary).AppendLine();
            fieldData.AppendLine(@"Content-Disposition: form-data; name=""messageheader""");
            fieldData.AppendLine();
            fieldData.AppendLine(status);
            // Only updates add the replaceContent part, set to true.
            if (modifyExisting)
            {
                fieldData.AppendFormat(SolvaTra.Common.Utilities.RestCallHelper.BoundaryMarker, SolvaTra.Common.Utilities.RestCallHelper.Boundary).AppendLine();
                fieldData.AppendLine(@"Content-Disposition: form-data; name=""replaceContent""");
                fieldData.AppendLine();
                fieldData.AppendLine(@"true");
            }
            fieldData.AppendFormat(SolvaTra.Common.Utilities.RestCallHelper.BoundaryMarker, SolvaTra.Common.Utilities.RestCallHelper.Boundary).AppendLine();
            // The file header carries the file name, and the next line carries the given MIME
            // type.
            fieldData.AppendFormat(SolvaTra.Common.Utilities.RestCallHelper.FileHeaderMarker, fileName).AppendLine();
            fieldData.AppendFormat(SolvaTra.Common.Utilities.RestCallHelper.ContentTypeFormat, mimeType).AppendLine();
            fieldData.AppendLine(@"Content-Transfer-Encoding: binary");
            fieldData.AppendLine();

            // Write request body.
            byte[] requestBody;
            using (MemoryStream bodyStream = new MemoryStream())
            {
                // Write initial form name/value pairs.
                var fieldDataBuffer = System.Text.Encoding.UTF8.GetBytes(fieldData.ToString());
                // The header text goes first, then the file bytes unchanged, so binary content is
                // not passed through a text encoding.
                bodyStream.Write(fieldDataBuffer, 0, fieldDataBuffer.Length);
                // File data.
                bodyStream.Write(file, 0, file.Length);
                // Write closing boundary.
                var boundaryBuffer = System.Text.Encoding.UTF8.GetBytes(String.Format(SolvaTra.Common.Utilities.RestCallHelper.BoundaryMarkerEnd, SolvaTra.Common.Utilities.RestCallHelper.Boundary));
                // The closing boundary must come after the file bytes for the body to end
                // correctly.
                bodyStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
                // Complete.
                bodyStream.Flush();
                requestBody = bodyStream.ToArray();
            }

            // The multipart content type embeds the same boundary used in the body; the response
            // goes through the retrying XML path.
            return GetXResponse(requestUri, "PUT", requestBody, String.Format(SolvaTra.Common.Utilities.RestCallHelper.MultipartContentType, SolvaTra.Common.Utilities.RestCallHelper.Boundary));
        }

        #endregion
	}
}
