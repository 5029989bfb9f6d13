/*
 * Checks VelnoDor credentials by exchanging a typed password for access tokens and then testing
 * those tokens with a live call. When a password is given, a request token is fetched, authorized
 * with the user name and an MD5 hash of the password, then swapped for an access token and secret.
 * The caller's credential is then replaced by one named after the account holder, whose password
 * packs both tokens. That password is split back into the tokens for a GetCompanies call, and any
 * failure is rethrown.
 */
using System;
using System.Net;
using System.Xml.Linq;
using SolvaTra.Common;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;
using Solvatra.Providers.ServiceProviders.VelnoDor.UIManager;

namespace Solvatra.Providers.ServiceProviders.VelnoDor {
    public class VelnoDorCredentialsValidator : ISolvaTraCredentialValidator {
        public string DocumentServiceName {
            get { return Resources.CDGlobalResources.DocumentServiceName; }
        }

        public bool RequiresEmail {
            get { return false; }
        }

        public ILoginControl GetLoginControl() {
            return new VelnoDorLoginControl();
        }

        /// <summary>
        /// The ref parameter lets the method replace the caller's credential, so after a login the
        /// caller holds the display name and packed tokens instead of the typed password.
        /// </summary>
        public void ValidateCredentials(ref NetworkCredential credentials) {
            // Validate user name and password
            string accessToken, tokenSecret;

            // Only a non-empty password starts the token exchange; the test call below runs in
            // either case.
            if (!String.IsNullOrEmpty(credentials.Password)) {
                // Get the tokens and generate the credentials
                try {
                    LoggerManager.Logger.Info("Login");
                    string requestToken, requestTokenSecret;

                    // The request token and secret from this step feed both the authorization and
                    // the access-token exchange, so these three calls must stay in this order.
                    VelnoDorRequestHandler.GetRequestToken(out requestToken, out requestTokenSecret);
                    LoggerManager.Logger.Info("Request token");

                    VelnoDorRequestHandler.AuthorizeToken(credentials.UserName,
                                                                CommonUtilities.MD5Hash(credentials.Password), requestToken,
                                                                requestTokenSecret);

                    LoggerManager.Logger.Info("Request auth");

                    VelnoDorRequestHandler.GetAccessToken(requestToken, requestTokenSecret, out accessToken,
                                                                out tokenSecret);
                } catch (Exception ex) {
                    // Rethrowing here means accessToken and tokenSecret are read only after all
                    // three steps succeed.
                    LoggerManager.Logger.Error("Authorization failed : {0}", ex);
                    throw;
                }

                VelnoDorRequestHandler requestHandler = new VelnoDorRequestHandler(accessToken, tokenSecret);

                XElement userInfo = requestHandler.GetUserDetails();

                credentials = new NetworkCredential(String.Format("{0} {1}",
                                                                  userInfo.GetElementVal("FIRST_NAME"),
                                                                  userInfo.GetElementVal("LAST_NAME")),
                                                    CommonUtilities.Combine(accessToken, tokenSecret));
            }

            // Test the credentials to see whether they work
            string actualAccessToken, actualTokenSecret;

            // After a login, the password holds exactly the value built by Combine above.
            CommonUtilities.Split(credentials.Password, out actualAccessToken, out actualTokenSecret);

            VelnoDorRequestHandler requestHandler1 = new VelnoDorRequestHandler(actualAccessToken,
                                                                                            actualTokenSecret);

            // make a simple getCompanies call
            try {
                requestHandler1.GetCompanies();
            } catch (ApplicationException ex) {
                // An "Unauthorized User" error is rethrown without the warning log; every other
                // failure is logged as a warning first.
                if (ex.Message == "Unauthorized User")
                    throw;

                LoggerManager.Logger.Warn(String.Format("Error accessing VelnoDor Service. {0}", ex));
                throw;
            } catch (Exception ex) {
                LoggerManager.Logger.Warn(String.Format("Error accessing VelnoDor Service. {0}", ex));
                throw;
            }
        }
    }
}
