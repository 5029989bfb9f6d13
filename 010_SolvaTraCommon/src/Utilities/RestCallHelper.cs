/*
 * Sends HTTP requests for the REST providers and reads their replies. The static members build a
 * GET request with the configured proxy, add an OAuth 1.0a Authorization header made by OAuthBase,
 * write a body and read the whole reply, aborting it when the operation handle is canceled.
 * RestCallHandler chains these for a subclass: its overloads narrow down to Send, which sets
 * method, proxy, timeout, signature and body in that order and returns the raw bytes, read back as
 * text or parsed as XML. ParseHttpResponseParameters and JoinHttpParameters read and write
 * form-encoded text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Plain HTTP calls of the REST providers: requests signed with OAuth 1.0a (signature in the
    /// Authorization header, over the method, the URL and its query parameters), form and
    /// multipart bodies, and replies read as text or bytes.
    /// </summary>
    public class RestCallHelper
    {
        /// <summary>
        /// Format strings for hand-built multipart bodies; {0} takes the boundary, a file name or a
        /// content type.
        /// </summary>
        public const string Boundary = "----------SolvaTraBoundary8d1e5b2c";
        public const string BoundaryMarker = "--{0}";
        public const string BoundaryMarkerEnd = "\r\n--{0}--\r\n";
        public const string FileHeaderMarker = "Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"";
        public const string ContentTypeFormat = "Content-Type: {0}";
        public const string MultipartContentType = "multipart/form-data; boundary={0}";

        /// <summary>
        /// A request for the URL built from the format; with no arguments the text is the URL.
        /// </summary>
        public static WebRequest CreateRequest(string urlFormat, params object[] args)
        {
            // With no arguments the text is used as it is, so a URL holding braces needs no
            // escaping.
            string url = args == null || args.Length == 0 ? urlFormat : string.Format(urlFormat, args);
            var request = WebRequest.Create(url);
            // Callers that need another method set it before signing, since the signature covers
            // the method.
            request.Method = "GET";
            UseProxy(request);
            return request;
        }

        /// <summary>The proxy of the user's settings (Options), where one is set.</summary>
        private static void UseProxy(WebRequest request)
        {
            var proxy = Config.ConfigManager.GetProxy();
            if (proxy != null)
                request.Proxy = proxy;
        }

        public static void AddOAuth(ref WebRequest request, string consumerKey, string consumerSecret, OAuthBase.SignatureTypes signatureType)
        {
            AddOAuth(ref request, consumerKey, consumerSecret, null, null, signatureType);
        }

        public static void AddOAuth(ref WebRequest request, string consumerKey, string consumerSecret, string token, string tokenSecret, OAuthBase.SignatureTypes signatureType)
        {
            var parameters = OAuthBase.GetOAuthParameters(request.Method, request.RequestUri, consumerKey, consumerSecret, token, tokenSecret, signatureType);
            // Gives a header such as OAuth oauth_consumer_key="k", oauth_nonce="…", with keys in
            // ordinal order from the sorted dictionary and each value Rfc3986-encoded; the query
            // stays in the URL and is covered by the signature.
            request.Headers[HttpRequestHeader.Authorization] = "OAuth " + string.Join(", ",
                parameters.Select(p => string.Format("{0}=\"{1}\"", p.Key, Rfc3986.Encode(p.Value))).ToArray());
        }

        public static void AddRequestBody(ref WebRequest request, string body, string contentType, IOperationHandle operationHandle)
        {
            AddRequestBody(ref request, Encoding.UTF8.GetBytes(body ?? string.Empty), contentType, operationHandle);
        }

        public static void AddRequestBody(ref WebRequest request, byte[] body, string contentType, IOperationHandle operationHandle)
        {
            // ContentLength and headers such as Authorization must be in place before
            // GetRequestStream, since HttpWebRequest refuses header changes once the request
            // stream is open.
            request.ContentType = contentType;
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
        }

        public static string GetResponse(WebRequest request, IOperationHandle operationHandle)
        {
            return Encoding.UTF8.GetString(GetResponseBytes(request, operationHandle));
        }

        /// <summary>
        /// Reads the whole reply; a canceled handle aborts the request (WebException "The request
        /// was aborted").
        /// </summary>
        public static byte[] GetResponseBytes(WebRequest request, IOperationHandle operationHandle)
        {
            // The same delegate instance is added and removed, so the handler really comes off the
            // event and the handle doesn't keep the request after the call.
            Action abort = request.Abort;
            if (operationHandle != null)
                operationHandle.Canceled += abort;
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (var buffer = new MemoryStream())
                {
                    // The whole reply is held in memory before it is returned.
                    stream.CopyTo(buffer);
                    return buffer.ToArray();
                }
            }
            finally
            {
                if (operationHandle != null)
                    operationHandle.Canceled -= abort;
            }
        }

        /// <summary>
        /// "a=1&amp;b=2" (form-encoded) as a dictionary of decoded names and values.
        /// </summary>
        public static Dictionary<string, string> ParseHttpResponseParameters(string text)
        {
            var result = new Dictionary<string, string>();
            // Empty pieces, such as those of "a=1&&b=2" or a trailing '&', are dropped.
            foreach (string pair in (text ?? string.Empty).Trim().Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = pair.IndexOf('=');
                string name = index < 0 ? pair : pair.Substring(0, index);
                string value = index < 0 ? string.Empty : pair.Substring(index + 1);
                // '+' becomes a space before unescaping, so "a+b=%2B" gives the name "a b" and the
                // value "+"; a piece without '=' gets an empty value, and a repeated name keeps
                // its last value.
                result[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return result;
        }

        /// <summary>
        /// Joins the pairs as "name=value&amp;..." as they are: callers encode what needs it.
        /// </summary>
        public static string JoinHttpParameters(Dictionary<string, string> parameters)
        {
            return string.Join("&", parameters.Select(p => p.Key + "=" + p.Value).ToArray());
        }

        /// <summary>
        /// Lets the nested types reach the shared encoder as Rfc3986.Encode.
        /// </summary>
        public class Rfc3986 : SolvaTra.Common.Utilities.Rfc3986
        {
        }

        /// <summary>
        /// OAuth 1.0a signing (RFC 5849): the signature base string is the method, the URL without
        /// its query, and the sorted, encoded oauth_* and query parameters.
        /// </summary>
        public class OAuthBase
        {
            public enum SignatureTypes
            {
                HMACSHA1,
                PLAINTEXT
            }

            public static SortedDictionary<string, string> GetOAuthParameters(string method, Uri uri, string consumerKey, string consumerSecret, string token, string tokenSecret, SignatureTypes signatureType)
            {
                // The nonce is 32 hex digits of a new GUID and the timestamp whole seconds since
                // the Unix epoch in UTC; the ordinal sort fixes the order of the header's
                // parameters.
                var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal)
                {
                    { "oauth_consumer_key", consumerKey },
                    { "oauth_nonce", Guid.NewGuid().ToString("N") },
                    { "oauth_signature_method", signatureType == SignatureTypes.HMACSHA1 ? "HMAC-SHA1" : "PLAINTEXT" },
                    { "oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() },
                    { "oauth_version", "1.0" },
                };
                // Without a token, oauth_token is left out entirely rather than sent empty.
                if (!string.IsNullOrEmpty(token))
                    oauth.Add("oauth_token", token);
                oauth.Add("oauth_signature", GenerateSignature(method, uri.Scheme + "://" + uri.Authority + uri.AbsolutePath, uri.Query, oauth, consumerSecret, tokenSecret, signatureType));
                return oauth;
            }

            /// <summary>
            /// The signature of a request whose oauth_* parameters (without oauth_signature) and raw
            /// query text are given; the server side checks a request by computing it again.
            /// </summary>
            public static string GenerateSignature(string method, string normalizedUrl, string query, IDictionary<string, string> oauthParameters, string consumerSecret, string tokenSecret, SignatureTypes signatureType)
            {
                // The key joins the encoded secrets with '&' and keeps the '&' without a token
                // secret, e.g. "cs&"; PLAINTEXT returns this key as the signature itself.
                string key = Rfc3986.Encode(consumerSecret) + "&" + Rfc3986.Encode(tokenSecret ?? string.Empty);
                if (signatureType == SignatureTypes.PLAINTEXT)
                    return key;
                // Any oauth_signature entry passed in is skipped, so a full set from
                // GetOAuthParameters can be signed again to check it.
                var all = new List<KeyValuePair<string, string>>(oauthParameters.Where(p => p.Key != "oauth_signature"));
                foreach (string pair in (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int index = pair.IndexOf('=');
                    // Query names and values are decoded here and encoded again below, so
                    // differently encoded query text gives the same signature.
                    all.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(index < 0 ? pair : pair.Substring(0, index)),
                        index < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(index + 1))));
                }
                // Sorted ordinally as whole encoded "name=value" strings: "a=2" comes before
                // "b=1", and a repeated name keeps both pairs, ordered by value.
                string normalized = string.Join("&", all.Select(p => Rfc3986.Encode(p.Key) + "=" + Rfc3986.Encode(p.Value))
                    .OrderBy(s => s, StringComparer.Ordinal).ToArray());
                // The joined parameter string is encoded once more, so its '&' and '=' appear as
                // %26 and %3D in the base string.
                string baseString = method.ToUpperInvariant() + "&" + Rfc3986.Encode(normalizedUrl) + "&" + Rfc3986.Encode(normalized);
                using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                {
                    // Base64 of the HMAC-SHA1 hash of the base string under the key.
                    return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
                }
            }
        }

        /// <summary>
        /// Base of a provider's request handler: every call is signed with the handler's OAuth
        /// properties and given its timeout (milliseconds).
        /// </summary>
        public abstract class RestCallHandler
        {
            /// <summary>
            /// Null sends unsigned requests.
            /// </summary>
            public OAuthProperties OAuth { get; set; }
            /// <summary>
            /// Zero or less keeps the request's default timeout.
            /// </summary>
            public int RequestTimeout { get; set; }

            protected XElement GetXResponse(string urlFormat, params object[] args)
            {
                // Builds the URL from the format as CreateRequest does and parses the reply as
                // XML.
                return GetXResponse(new Uri(args.Length == 0 ? urlFormat : string.Format(urlFormat, args)), "GET");
            }

            protected XElement GetXResponse(Uri requestUri, string method)
            {
                // The cast picks the string-body overload, which a bare null would leave
                // ambiguous.
                return GetXResponse(requestUri, method, (string)null, null);
            }

            protected virtual XElement GetXResponse(Uri requestUri, string method, byte[] body, string contentType)
            {
                return XElement.Parse(GetResponse(requestUri, method, body, contentType));
            }

            protected virtual XElement GetXResponse(Uri requestUri, string method, string body, string contentType)
            {
                return XElement.Parse(GetResponse(requestUri, method, body, contentType));
            }

            protected string GetResponse(Uri requestUri)
            {
                return GetResponse(requestUri, "GET", (string)null, null);
            }

            protected virtual string GetResponse(Uri requestUri, string method, string body, string contentType)
            {
                return GetResponse(requestUri, method, body == null ? null : Encoding.UTF8.GetBytes(body), contentType);
            }

            protected virtual string GetResponse(Uri requestUri, string method, byte[] body, string contentType)
            {
                // The reply is decoded as UTF-8 whatever charset the server declares.
                return Encoding.UTF8.GetString(Send(requestUri, method, body, contentType));
            }

            protected byte[] GetResponseBytes(string urlFormat, params object[] args)
            {
                return Send(new Uri(args.Length == 0 ? urlFormat : string.Format(urlFormat, args)), "GET", null, null);
            }

            private byte[] Send(Uri requestUri, string method, byte[] body, string contentType)
            {
                WebRequest request = WebRequest.Create(requestUri);
                // The method is set before signing because it is part of the base string, and the
                // body is written last because the request stream can't be opened before the
                // headers are complete.
                request.Method = method;
                UseProxy(request);
                if (RequestTimeout > 0)
                    request.Timeout = RequestTimeout;
                if (OAuth != null)
                    AddOAuth(ref request, OAuth.ConsumerKey, OAuth.ConsumerSecret, OAuth.Token, OAuth.TokenSecret, OAuth.SignatureType);
                // The body isn't part of the signature; only the URL's query parameters are.
                if (body != null)
                    AddRequestBody(ref request, body, contentType, null);
                // No handle is passed, so calls through a handler can't be canceled by one.
                return RestCallHelper.GetResponseBytes(request, null);
            }

            /// <summary>
            /// Credentials and signature method for signing, fixed when constructed.
            /// </summary>
            public class OAuthProperties
            {
                public OAuthProperties(string consumerKey, string consumerSecret, string token, string tokenSecret, OAuthBase.SignatureTypes signatureType)
                {
                    ConsumerKey = consumerKey;
                    ConsumerSecret = consumerSecret;
                    Token = token;
                    TokenSecret = tokenSecret;
                    SignatureType = signatureType;
                }

                public string ConsumerKey { get; private set; }
                public string ConsumerSecret { get; private set; }
                public string Token { get; private set; }
                public string TokenSecret { get; private set; }
                public OAuthBase.SignatureTypes SignatureType { get; private set; }
            }
        }
    }
}
