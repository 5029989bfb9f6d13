/*
 * Checks a user name and password against the Google Docs list service by running a real query
 * against it, not just by checking their form. ValidateCredentials first rejects null or blank
 * values. It then builds a DocumentsRequest from the credentials, applies any configured proxy,
 * and asks for a single document. If that query succeeds the credentials work; login and captcha
 * failures come back as SolvaTraException.
 */
using System;
using System.Net;
using Google.Documents;
using Google.GData.Client;
using Google.GData.Documents;
using SolvaTra.Common.Config;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;

namespace Solvatra.Providers.ServiceProviders.Google.Common
{
    public class GoogleCredentialValidator : ISolvaTraCredentialValidator
    {
        #region ISolvaTraCredentialValidator Members
        public string DocumentServiceName
        {
            // Fixed service name reported through the interface; nothing in this class reads it.
            get { return "writely"; }
        }

        public bool RequiresEmail
        {
            // Always true, so callers collect an email-style user name, which is passed as-is to
            // GDataCredentials.
            get { return true; }
        }

        public ILoginControl GetLoginControl()
        {
            return new DefaultLoginControl();
        }

        /// <summary>
        /// The credentials are taken by ref to match the interface; this method never reassigns
        /// them. It throws ArgumentNullException for a null object, user name or password, and
        /// ArgumentException when either is only whitespace. It throws SolvaTraException for a
        /// rejected login or a captcha demand, and rethrows any other failure.
        /// </summary>
        public void ValidateCredentials(ref NetworkCredential credentials)
        {
            LoggerManager.Logger.Debug("GoogleCredentialValidator.ValidateCredentials");
            if (credentials == null)
            {
                throw new ArgumentNullException();
            }

            if (credentials.UserName == null ||
                credentials.Password == null)
            {
                throw new ArgumentNullException();
            }

            // Trim is used only for this check; the untrimmed values are what get sent to the
            // service.
            if (credentials.UserName.Trim().Length == 0 ||
                credentials.Password.Trim().Length == 0)
            {
                throw new ArgumentException();
            }

            LoggerManager.Logger.Debug("Trying to connect using the given username and password");
            var cre = new GDataCredentials(credentials.UserName,
                                           credentials.Password);
            // "SolvaTra-2.0" is the application name sent to the service with each request.
            var req = new RequestSettings("SolvaTra-2.0", cre);
            var documentsRequest = new DocumentsRequest(req);

            LoggerManager.Logger.Debug("Setting proxy settings into request if needed");
            // Any proxy error is logged and swallowed, so validation still goes on with the
            // request's default connection settings.
            try
            {
                var proxy = ConfigManager.GetProxy();
                if (proxy != null)
                {
                    // The cast expects the service's request factory to be a GDataRequestFactory;
                    // any other type throws here and is caught below.
                    var factory = (GDataRequestFactory)documentsRequest.Service.RequestFactory;
                    factory.Proxy = proxy;
                    LoggerManager.Logger.Debug("Proxy setted to " + proxy.Address);
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Error trying to set the proxy", ex);
            }

            try
            {
                // Asking for at most one entry keeps the check small; running the query is what
                // makes the service authenticate, so its outcome is the validation result.
                documentsRequest.Service.Query(new DocumentsListQuery { NumberToRetrieve = 1 });
                LoggerManager.Logger.Debug("Connection sucessful using the given username and password");
            }
            catch (InvalidCredentialsException ex)
            {
                LoggerManager.Logger.Error("Invalid username or password" + ex);
                throw new SolvaTraException("Invalid username or password", ex);
            }
            catch (CaptchaRequiredException ex)
            {
                LoggerManager.Logger.Error("Captcha solving required" + ex);
                throw new SolvaTraException("Captcha solving required");
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Error trying to connect to google" + ex);
                // Other errors, such as network failures, propagate unchanged with their original
                // stack trace.
                throw;
            }
        }
        #endregion
    }
}
