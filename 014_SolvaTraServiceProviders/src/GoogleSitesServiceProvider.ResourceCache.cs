/*
 * Adds one field to the partial Google Sites provider class: a cache of untyped key-value pairs
 * stored in a Hashtable.
 */
using System.Collections;

using SolvaTra.Types;
using SolvaTra.Interfaces;
using SolvaTra.Common;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

using Utils;
using SolvaTra.Common.Async;
using System.Security.Cryptography;
using System.Windows.Forms;

using IconsManager;
using NLog;
using SolvaTra.CredentialManagement;

using GoogleSitesProvider;
using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.AccessControl;

namespace SolvaTra.ServiceProviders {
	public partial class GoogleSitesServiceProvider : AbstractServiceProvider {
		/// <summary>
		/// Readonly only fixes the reference once construction ends, so entries can still be added
		/// or removed; keys and values are object, so reads need casts.
		/// </summary>
		private readonly Hashtable ResourceCache;
	}
}
