using System;
using System.Net;
using System.Reflection;
using SolvaTra.Common.Logging;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace SolvaTra.Common.Utilities
{
    public static class SllCertificateValidator
    {
        /// <summary>
        /// This Functions checks to see if 
        /// it can access a given URI protected with a secure connection  
        /// and assesses whether that URI has good certificate
        /// returns true if it does,
        /// false if was able to connect to service and has issues, like expired certificate or has incomplete certificate chain
        /// true - otherwise
        /// </summary>
        public static bool isUriCertificateIsValidSsl(Uri uri)
        {
            // A null or non-HTTPS uri skips the check and reports true.
            var certGood = true;  //non-https addresses are not checked so assume always good
            if (!string.IsNullOrWhiteSpace(uri?.Scheme) && uri.Scheme == Uri.UriSchemeHttps)
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowAutoRedirect = true;
                // The connection is closed after the response rather than left open for reuse.
                request.KeepAlive = false;
                request.Method = "GET";

                lock (_settingsLock)
                {
                // to save changes to system wide network configuration we need to store changed settings and restore it at 'finally'
                var priorCertValidationCallback = ServicePointManager.ServerCertificateValidationCallback;
                var priorCertificateRevocationList = ServicePointManager.CheckCertificateRevocationList;

                // Both settings are process-wide. While this request runs, every other HTTPS
                // request in the process also uses this callback and revocation checking. The
                // finally block puts the prior values back even when GetResponse throws.
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
                ServicePointManager.CheckCertificateRevocationList = true;
                try
                {
                    using (var response = request.GetResponse())
                    { }
                }
                catch (WebException cwe)
                {
                    // Only TrustFailure counts as invalid; a false return from the callback
                    // surfaces here as TrustFailure. Timeouts, DNS failures and HTTP error
                    // statuses are only logged, and the method still returns true.
                    if (cwe.Status == WebExceptionStatus.TrustFailure)
                    {
                        certGood = false;
                        _log.Warn($"isUriCertificateIsValidTls :{uri} has certificate issues");
                    }
                    else
                    {
                        _log.Warn($"isUriCertificateIsValidTls : Unexpected WebException for : {uri} Exception: {cwe}");
                    }
                }
                catch (Exception ex)
                {
                    //Something went wrong, for now going this from logging purposes only
                    _log.Warn($"isUriCertificateIsValidTls : Unexpected exception for : {uri} Exception: {ex}");
                }
                finally
                {
                    ServicePointManager.ServerCertificateValidationCallback = priorCertValidationCallback;
                    ServicePointManager.CheckCertificateRevocationList = priorCertificateRevocationList;
                }
                }
            }
            _log.Info($"{uri} has {(certGood?"valid":"invalid")} cerificate"); 
            return certGood;
        }

        /// <summary>
        ///  According to the doc: This callback must not be tied to any object (unless you want to run
        ///   into the 'an appdomain attempted to access an unloaded appdomain' (hence, no instance methods)
        /// </summary>
        private static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error, a name mismatch alone included, rejects the certificate.
            var isOk = sslPolicyErrors == SslPolicyErrors.None;

            if (!isOk) {
                
                // The sender may not be an HttpWebRequest, which leaves the address blank in the
                // message.
                var message = $"Dectected certificate issue:{sslPolicyErrors} for {(sender as HttpWebRequest)?.RequestUri}";
                // Chain details are logged only when chain errors are the sole flag. Combined with
                // a name mismatch, only the flags are logged.
                if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors )
                 {
                    if (chain?.ChainStatus != null) {
                      foreach (X509ChainStatus s in chain.ChainStatus)
                        {
                            message += $"{Environment.NewLine}Status: {s.Status} Status Info: {s.StatusInformation}";
                        }
                    }
                }
                _log.Warn(message);
            }
            return isOk;
            
        }
        
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly object _settingsLock = new object();
    }
}
