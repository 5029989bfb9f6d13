/*
 * Watches server reachability on a timer and reacts when it changes. Each iteration probes every
 * service provider in parallel and reports Online if any one answers, unless a flag file forces
 * Offline. When the status changes, StatusChanged and AfterStatusChanged are raised around the
 * update. While the server is Online, each iteration may also refresh the cache and run a
 * scheduled merge of offline files. A private lock lets only one check run at a time: timer
 * iterations skip if a check is already running, while a CheckNow(true) call waits for it.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Properties;
using SolvaTra.Common.Utilities;

#endregion

namespace SolvaTra.Common.Offline
{
    public class OfflineCheckMonitor : TimedMonitor
    {
        private const int DefaultIntervalForOfflineCheck = 10000;
        public event EventHandler<StatusEventArgs> StatusChanged;
        public event EventHandler<StatusEventArgs> AfterStatusChanged;
        /// <summary>
        /// Held for the whole of each check, so status comparison, events and cache work never
        /// interleave.
        /// </summary>
        private readonly object _lock;

        public ServerStatuses CurrentStatus { get; private set; }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first Online check with auto-update enabled always
        /// refreshes the cache.
        /// </summary>
        private DateTime _timeLastUpdatedCache;

        private TimeSpan _timerInterval;

        public OfflineCheckMonitor(TimeSpan interval)
        {
            _lock = new object();
            CurrentStatus = ServerStatuses.Unknown;
            _timerInterval = interval;
        }

        /// <summary>
        /// Returns true only when the probed status differed from CurrentStatus; false also when
        /// the lock was busy without waiting or the check threw before changing status.
        /// </summary>
        public bool CheckNow(bool isWaitForResult)
        {
            var restartMonitor = false;
            var isLocked = false;
            try
            {
                if (isWaitForResult)
                {
                    Monitor.Enter(_lock);
                    isLocked = true;
                }
                else
                {
                    // Returns at once, so a timer tick never queues behind a running check.
                    isLocked = Monitor.TryEnter(_lock);
                }

                if (isLocked)
                {
                    var checkStatus = CheckStatus();
                    if (checkStatus != CurrentStatus)
                    {
                        restartMonitor = true;
                        LoggerManager.Logger.Info(
                            string.Format("Status changed from {0} to {1}",
                                          CurrentStatus,
                                          checkStatus));

                        SetStatus(checkStatus);
                    }
                    if (checkStatus == ServerStatuses.Online)
                    {
                        if (SolvaTraCachingManager.Instance.IsAutoUpdateCache)
                        {
                            // For example, with a 300-second interval and the last refresh 400
                            // seconds ago, the cache is refreshed now. The timestamp is set before
                            // the call, so a failing refresh waits a full interval before it is
                            // tried again.
                            if ((DateTime.Now - _timeLastUpdatedCache).TotalSeconds >=
                                SolvaTraCachingManager.Instance.AutoUpdateCacheIntervalInSeconds)
                            {
                                _timeLastUpdatedCache = DateTime.Now;
                                SolvaTraCachingManager.Instance.CheckForUpdatesInCache();
                            }
                        }

                        // DateTime.MinValue means no merge is scheduled. Clearing it before
                        // merging makes the merge run once, even if it throws.
                        if (NextTimeToShowMergeForm != DateTime.MinValue && 
                            DateTime.Now > NextTimeToShowMergeForm)
                        {
                            NextTimeToShowMergeForm = DateTime.MinValue;
                            SolvaTraCachingManager.Instance.MergeOfflineFiles();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // All errors are logged and swallowed; the return value stays true if the status
                // had already changed.
                LoggerManager.Logger.Error("An error occurred while checking server status", e);
            }
            finally
            {
                if (isLocked)
                {
                    Monitor.Exit(_lock);
                }
            }

            return restartMonitor;
        }

        /// <summary>
        /// StatusChanged handlers still see the old CurrentStatus, and AfterStatusChanged handlers
        /// see the new one. Setting the same status raises nothing.
        /// </summary>
        public void SetStatus(ServerStatuses newStatus)
        {
            if (CurrentStatus != newStatus)
            {
                OnBeforeStatusChanged(new StatusEventArgs(newStatus));
                CurrentStatus = newStatus;
                OnAfterStatusChanged(new StatusEventArgs(newStatus));
            }
        }

        protected override TimeSpan TimerInterval
        {
            get
            {
                return _timerInterval;
            }
        }

        protected override bool IsPaused
        {
            // While offline mode is unsupported, iterations are paused rather than stopped.
            get { return !SolvaTraCachingManager.Instance.IsSupportOfflineMode; }
        }

        protected override bool IsStopped
        {
            get { return false; }
        }

        protected override bool StartImmediately
        {
            get { return true; }
        }

        protected override bool IterateMonitor()
        {
            return CheckNow(false);
        }

        /// <summary>
        /// The flag file overrides all probing and needs no provider call.
        /// </summary>
        private ServerStatuses CheckStatus()
        {
            // First of all -- check whether offline mode is forced on by a flag file
            if (File.Exists(Settings.Default.OfflineModeForcedOnFlagFileName))
            {
                return ServerStatuses.Offline;
            }

            // Any exception from IsOnline counts as Offline, so one broken provider cannot fail
            // the whole check.
            Func<ISolvaTraServiceProvider, ServerStatuses> checkConnection =
                provider =>
                {
                    try
                    {
                        var isOnline = provider.IsOnline();
                        if (isOnline)
                        {
                            return ServerStatuses.Online;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    return ServerStatuses.Offline;
                };

            var openedConnections = new List<IAsyncResult>();
            // With no providers at all the server is treated as Online; the list is used only for
            // this count.
            var providers = new List<ISolvaTraServiceProvider>(ServiceProviderFactory.GetAllProviderInstances());
            if (providers.Count > 0)
            {
                foreach (var owsProxy in ServiceProviderFactory.GetAllProviderInstances())
                {
                    // BeginInvoke runs each probe on a thread-pool thread, so slow providers are
                    // waited on concurrently.
                    var ar = checkConnection.BeginInvoke(owsProxy, null, null);
                    if (ar != null)
                    {
                        openedConnections.Add(ar);
                    }
                }
                // Results are awaited in list order and the first Online ends the check. For
                // example, if A is offline and B is online, this returns Online after A and B
                // finish. Offline results only when every probe reports Offline.
                foreach (var res in openedConnections)
                {
                    var status = checkConnection.EndInvoke(res);
                    if (status == ServerStatuses.Online)
                    {
                        return ServerStatuses.Online;
                    }
                }
                return ServerStatuses.Offline;
            }
            return ServerStatuses.Online;
        }

        private void OnBeforeStatusChanged(StatusEventArgs e)
        {
            // Handlers run synchronously on the checking thread, inside the lock when called from
            // CheckNow.
            if (StatusChanged != null)
            {
                StatusChanged(this, e);
            }
        }

        private void OnAfterStatusChanged(StatusEventArgs e)
        {
            if (AfterStatusChanged != null)
            {
                AfterStatusChanged(this, e);
            }
        }

        /// <summary>
        /// Once Online and past this time, the next iteration merges offline files and resets this
        /// to DateTime.MinValue.
        /// </summary>
        public DateTime NextTimeToShowMergeForm { get; set; }
    }
}
