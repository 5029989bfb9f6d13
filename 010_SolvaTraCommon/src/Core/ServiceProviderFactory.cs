using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Core
{
    /// <summary>
    /// A factory that keeps track of all registered service providers.
    /// </summary>
    public static class ServiceProviderFactory
    {
        /// <summary>
        /// A list of all active service providers (not a dictionary, because currently
        /// this does not seem to add any valuable info).
        /// </summary>
        private static readonly List<ISolvaTraServiceProvider> ActiveProviderInstances;

        /// <summary>
        /// An object to use for synchronization of updates to the list here.
        /// </summary>
        private static readonly object lockObject;

        /// <summary>
        /// Initializes the <see cref="ServiceProviderFactory" /> class.
        /// </summary>
        static ServiceProviderFactory()
        {
            ActiveProviderInstances = new List<ISolvaTraServiceProvider>();
            lockObject = new object();
        }

        /// <summary>
        /// Occurs when account added.
        /// </summary>
        public static event Action<ISolvaTraServiceProvider> OnAccountAdded;

        /// <summary>
        /// Gets the synchronize root.
        /// </summary>
        public static object SyncRoot
        {
            get
            {
                return lockObject;
            }
        }

        #region Public provider management

        /// <summary>
        /// Adds the provider instance.
        /// </summary>
        /// <param name="provider">The provider.</param>
        public static void AddProviderInstance(ISolvaTraServiceProvider provider)
        {
            ArgChecker.AssertArgNotNull(provider, "provider");

            lock (lockObject)
            {
                // Contains relies on the provider's equality, so it is reference identity unless
                // the provider overrides Equals.
                if (!ActiveProviderInstances.Contains(provider))
                {
                    LoggerManager.Logger.Info("Service provider registered: {0}", provider.UniqueId);
                    ActiveProviderInstances.Add(provider);
                    if (OnAccountAdded != null)
                    {
                        // The event is raised inside the lock. Handlers run while the registry is
                        // locked and should not block on another thread that needs SyncRoot.
                        OnAccountAdded(provider);
                    }

                    // The early return inside the lock is the success path. Reaching the throw
                    // below means the provider was already present.
                    return;
                }
            }

            LoggerManager.Logger.Error("Service provider already registered: {0}", provider.UniqueId);
            // A duplicate add is an error and throws, while a missing remove only logs a warning.
            throw new Exception(string.Format("A service provider by the id of {0} already exists", provider.UniqueId));
        }

        /// <summary>
        /// Removes the provider instance.
        /// </summary>
        /// <param name="provider">The provider.</param>
        public static void RemoveProviderInstance(ISolvaTraServiceProvider provider)
        {
            ArgChecker.AssertArgNotNull(provider, "provider");

            lock (lockObject)
            {
                if (ActiveProviderInstances.Contains(provider))
                {
                    LoggerManager.Logger.Info("Service provider unregistered: {0}", provider.UniqueId);
                    ActiveProviderInstances.Remove(provider);
                    return;
                }
            }

            LoggerManager.Logger.Warn("A service provider with id of {0} was not found while attempted to remove it.", provider.UniqueId);
        }

        /// <summary>
        /// Gets a list of all provider instances.
        /// </summary>
        /// <returns>All active service providers.</returns>
        public static ISolvaTraServiceProvider[] GetAllProviderInstances()
        {
            ISolvaTraServiceProvider[] prvs;
            lock (lockObject)
            {
                // A copy is returned, so callers can iterate without holding the lock while other
                // threads add or remove providers.
                prvs = ActiveProviderInstances.ToArray();
            }

            return prvs;
        }

        #endregion Public provider management

        /// <summary>
        /// Gets all provider instances by name.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns>All providers with the specified name.</returns>
        public static ISolvaTraServiceProvider[] GetAllProviderInstances(string providerName)
        {
            ISolvaTraServiceProvider[] prvs;
            lock (lockObject)
            {
                // The name match is case-sensitive, and an empty array means no provider has that
                // name.
                prvs = ActiveProviderInstances.Where(prv => prv.ProviderName == providerName).ToArray();
            }

            return prvs;
        }

        /// <summary>
        /// Gets the provider instance.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Provider instance based on unique ID.</returns>
        public static ISolvaTraServiceProvider GetProviderInstance(string id)
        {
            ISolvaTraServiceProvider prv;
            lock (lockObject)
            {
                // If several providers share an id, the first one added wins. An unknown or null
                // id yields null.
                prv = ActiveProviderInstances.FirstOrDefault(p => p.UniqueId == id);
            }

            return prv;
        }

        /// <summary>
        /// Gets the provider instance based on the settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>Provider instance based on user account settings.</returns>
        public static ISolvaTraServiceProvider GetProviderInstance(AccountSettings settings)
        {
            lock (lockObject)
            {
                // The query is deferred, so each Count() and First() re-runs IsDefinedBySettings.
                // All of this stays inside the lock so that every run sees the same list.
                IEnumerable<ISolvaTraServiceProvider> instances = from prv in ActiveProviderInstances
                                                                  where prv.IsDefinedBySettings(settings)
                                                                  select prv;
                // Exactly one match is required. Both zero and several matches return null, so
                // callers cannot tell them apart except through the log.
                if (instances != null && instances.Count() == 1)
                {
                    return instances.First();
                }
                else if (instances == null)
                {
                    LoggerManager.Logger.Error("Cannot invoke Linq queries on the providers list.");
                    return null;
                }
                else if (instances.Count() > 1)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (ISolvaTraServiceProvider inst in instances)
                    {
                        sb.AppendFormat("{0};", inst.UniqueId);
                    }

                    LoggerManager.Logger.Error("Multiple matches found for account {0} service providers maybe not initialized", sb.ToString());
                    return null;
                }
                else if (instances.Count() == 0)
                {
                    LoggerManager.Logger.Error("No service providers registered for specified settings, did you open the SolvaTra Outlook Folder?");
                    return null;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
