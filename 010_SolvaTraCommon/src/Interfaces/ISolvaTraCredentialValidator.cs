using System.Net;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The control a provider shows to ask for its credentials.
    /// </summary>
    public interface ILoginControl
    {
        /// <summary>
        /// The user name and password in the fields; set, it fills them in.
        /// </summary>
        NetworkCredential Credentials { get; set; }
    }

    /// <summary>
    /// Checks a user's credentials against a document service before the account is added.
    /// </summary>
    public interface ISolvaTraCredentialValidator
    {
        string DocumentServiceName { get; }

        /// <summary>
        /// True when the user name must be an e-mail address.
        /// </summary>
        bool RequiresEmail { get; }

        ILoginControl GetLoginControl();

        /// <summary>
        /// Throws when the service refuses the credentials; may complete them (e.g. the user name).
        /// </summary>
        void ValidateCredentials(ref NetworkCredential credentials);
    }
}
