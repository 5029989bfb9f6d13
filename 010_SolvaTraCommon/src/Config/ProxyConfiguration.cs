using System;
using System.Net;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config {
	/// <summary>
	/// Manage Proxy configuration
	/// </summary>
	public class ProxyConfiguration {
		/// <summary>
		/// Activate proxy configuration
		/// </summary>
		public bool UseProxy { get; internal set; }

		/// <summary>
		/// Proxy port
		/// </summary>
		public int Port { get; internal set; }

		/// <summary>
		/// Activate proxy connection with identification
		/// </summary>
		public bool RequireAuthentication { get; set; }

        /// <summary>
        /// Proxy user name to use in case of identification
        /// </summary>
        public string User { get; set; }

		/// <summary>
		/// Proxy encrypted password to use in case of identification
		/// </summary>
		public string EncryptedPassword { get; internal set; }

        /// <summary>
        /// Setting a clear form password will encrypt it and store it in <see cref="EncryptedPassword"/>
        /// </summary>
        public string Password { set { EncryptedPassword = string.IsNullOrEmpty(value) ? string.Empty : SolvaTraEncryption.EncryptToBase64String(value); } }

		/// <summary>
		/// Proxy Address
		/// </summary>
        public string Address { get; internal set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public ProxyConfiguration(bool enabled, string address, int port) {
			// Port and address are stored as given; they are only checked when the proxy object is
			// built.
			Port = port;
			Address = address;
			UseProxy = enabled;
		}

		/// <summary>
		/// Return a web proxy WebProxy object for url requests
		/// </summary>
		public WebProxy GetWebProxyObject() {
			// Null means no proxy, either because it is disabled or because creation failed.
			if(UseProxy) {
				try {
					WebProxy webProxy = new WebProxy(Address, Port);
					// With authentication, the stored password is decrypted on every call and
					// never kept in clear form on this object.
					if(RequireAuthentication) {
						// Decrypt password
						string password = SolvaTraEncryption.DecryptFromBase64String(EncryptedPassword);
						webProxy.Credentials = new NetworkCredential(User, password);
					} else {
						// Without authentication, the proxy uses the current user's credentials.
						webProxy.Credentials = CredentialCache.DefaultCredentials;
						webProxy.UseDefaultCredentials = true;
					}
					return webProxy;
				} catch(Exception ex) {
					// Any failure in creating the proxy or decrypting the password, such as a bad
					// address, port or stored password, is logged here and the method falls
					// through to return null.
					LoggerManager.Logger.Warn("Cannot create MapQuest Proxy ({0}:{1}) : {2}", Address, Port, ex);
				}
			}
			// By default, no proxy return null
			return null;
		}
	}
}
