/*
 * Watches one file for creation, modification, deletion and rename, and merges the burst of
 * file-system events from a single save into one ConfigurationChanged event. Each watcher event
 * counts a change and pushes a one-shot timer 250 ms into the future. When the timer fires, the
 * handler raises the event while holding a lock it tries to take without blocking; if an earlier
 * run still holds the lock, the timer is re-armed instead. CheckForNewConfig fires the timer
 * immediately.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Notifications
{
    sealed class ConfigChangeNotifier : IDisposable
    {
        private readonly FileSystemWatcher _watcher;
        private readonly Timer _configChangedHandlingTimer;
        /// <summary>
        /// Counts changes since the last run. Watcher threads increment it and the timer callback
        /// reads and clears it, and the value is used only for logging.
        /// </summary>
        private int _currentNumberOfChanges;
        // Object for attemps to refresh the config
        private readonly Object _findDiffsSyncObj = new Object();
        // Object for timer reset to make sure timer changes are atomic
        private readonly Object _setTimerSyncObj = new Object();
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ConfigChangeNotifier(string configFilePath)
        {
            ArgChecker.AssertArgNotNullOrEmpty(configFilePath, "configFilePath");

            // The filter is the file's name, so only that file in its directory raises events.
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(configFilePath), Path.GetFileName(configFilePath));

            _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
            _watcher.Created += ConfigHasBeenUpdated;
            _watcher.Changed += ConfigHasBeenUpdated;
            _watcher.Deleted += ConfigHasBeenUpdated;
            _watcher.Renamed += ConfigHasBeenUpdated;

            // The timer is created disarmed, so only watcher events or CheckForNewConfig start it.
            // Events are enabled last, after the timer exists, since handlers call into it.
            _configChangedHandlingTimer = new Timer(OnConfigChanged, null, Timeout.Infinite, Timeout.Infinite);
            _currentNumberOfChanges = 0;
            _watcher.EnableRaisingEvents = true;
        }

        public void Dispose()
        {
            _watcher.EnableRaisingEvents = false;
            _watcher.Created -= ConfigHasBeenUpdated;
            _watcher.Changed -= ConfigHasBeenUpdated;
            _watcher.Deleted -= ConfigHasBeenUpdated;
            _watcher.Renamed -= ConfigHasBeenUpdated;
            _watcher.Dispose();

            _configChangedHandlingTimer.Dispose();
        }

        public event EventHandler<ConfigurationChangedEventArgs> ConfigurationChanged;

        private void InvokeConfigurationChanged()
        {
            var evt = ConfigurationChanged;

            if (evt != null)
            {
                evt(this, new ConfigurationChangedEventArgs());
            }
        }

        private void ConfigHasBeenUpdated(object sender, FileSystemEventArgs e)
        {
            _log.InfoFormat("detected change {0} in configuration. queuing process work.", e.ChangeType);

            Interlocked.Increment(ref _currentNumberOfChanges);

            ResetTimer();
        }

        /// <summary>
        /// Each call restarts the 250 ms countdown. For example, events at 0, 100 and 200 ms
        /// produce a single run at about 450 ms.
        /// </summary>
        public void ResetTimer()
        {
            const int doubleTabWrittingPeriod = 250;
            lock (_setTimerSyncObj)
            {
                _configChangedHandlingTimer.Change(doubleTabWrittingPeriod, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Due time 0 runs the handler at once on a thread-pool thread, and this method returns
        /// without waiting for it.
        /// </summary>
        public void CheckForNewConfig()
        {
            lock (_setTimerSyncObj)
            {
                _configChangedHandlingTimer.Change(0, Timeout.Infinite);
            }
        }

        private void OnConfigChanged(object state)
        {
            // A timer re-armed during a run can fire while that run is still going. Re-arming
            // instead of running in parallel means a change that arrives mid-run is handled in a
            // later run.
            if (!Monitor.TryEnter(_findDiffsSyncObj))
            {
                _log.InfoFormat("already refreshing configuration, reseting timer");
                ResetTimer();
                return;
            }

            try
            {
                using (var odc = new ODC("RefreshConfiguration"))
                {
                    // read and reset configuration change vars
                    int count = Interlocked.Exchange(ref _currentNumberOfChanges, 0);
                    _log.InfoFormat("processing {0} changes in config file", count);

                    InvokeConfigurationChanged();
                    odc.Successful = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed getting configuration diffs.", ex);
            }
            finally
            {
                // Releasing the lock in finally keeps an exception in a handler from locking out
                // every later run.
                Monitor.Exit(_findDiffsSyncObj);
            }
        }
    }

    internal class ConfigurationChangedEventArgs : EventArgs
    {
        public ConfigurationChangedEventArgs()
        {
        }
    }
}
