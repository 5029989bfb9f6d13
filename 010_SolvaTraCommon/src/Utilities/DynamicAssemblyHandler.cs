/*
 * Base class that keeps a newer copy of an assembly in a DynamicLibs subfolder of the application
 * data path and loads it when its version is higher than the installed file's. Subclasses supply
 * the version and update URLs and receive the accepted assembly through LatestAssemblyLoaded.
 * LoadLatestAssembly copies the stored file to a temporary path, loads that copy, and compares its
 * assembly version with the installed file's file version. The timer tick handler checks for an
 * update and reloads only when a load was already attempted and loading is not being ignored. The
 * download step writes the response to a temporary file and then copies it over the stored path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using SolvaTra.Common.Logging;


namespace SolvaTra.Common.Utilities
{
    public abstract class DynamicAssemblyHandler : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string _assemblyName;
        protected readonly string _latestAssemblyFolder;
        protected readonly string _latestAssemblyPath;
        private Timer _checkUpdatesTimer;
        /// <summary>
        /// Set by LoadLatestAssembly after every attempt, whether it succeeded or not. The tick
        /// handler reloads only once this is true.
        /// </summary>
        protected bool _latestAssemblyLoadAttempted;
        /// <summary>
        /// When true, the tick handler skips loading a newer download. It is protected and left for
        /// subclasses to set.
        /// </summary>
        protected bool _ignoreLatestAssemblyLoad;

        protected abstract string VersionUrl { get; }
        protected abstract string UpdateUrl { get; }
        protected abstract void LatestAssemblyLoaded(Assembly assembly);

        protected DynamicAssemblyHandler(string assemblyName)
        {
            ArgChecker.AssertArgNotNullOrEmpty(assemblyName, "assemblyName");
            _assemblyName = assemblyName;
            _latestAssemblyFolder = Path.Combine(CommonUtils.AppDataPath, "DynamicLibs");
            // For an assembly name of X.dll, the stored copy lives at
            // AppDataPath\DynamicLibs\X.dll.
            _latestAssemblyPath = Path.Combine(_latestAssemblyFolder, _assemblyName);
        }


        public void Dispose()
        {
        }

        private void OnCheckUpdatesTimerTick(object state)
        {
            // Exceptions are logged rather than rethrown, because a throw from a timer callback
            // would escape on a pool thread.
            try
            {
                if (CheckForLatestAssembly())
                {
                    if (_latestAssemblyLoadAttempted && !_ignoreLatestAssemblyLoad)
                    {
                        _log.InfoFormat("Newer assembly downloaded, load it... [{0}]", _assemblyName);
                        LoadLatestAssembly();
                    }
                    else
                    {
                        _log.InfoFormat("Ignore newer assembly loading. [LoadAttempted: {0}] [IgnoreLoad: {1}]",_latestAssemblyLoadAttempted, _ignoreLatestAssemblyLoad);
                    }
                }
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Exception in check assembly updates [{0}]", e, _assemblyName);
            }
        }

        private bool CheckForLatestAssembly()
        {
            return false;
        }

        protected virtual void InterceptRequest(WebRequest request)
        {
        }

        protected virtual void VersionCallFailed()
        {
        }

        private bool DownloadLatestAssembly()
        {
            try
            {
                _log.InfoFormat("Download new latest assembly... [{0}]", _assemblyName);
                using (var responseStream = WebRequest.Create(UpdateUrl).GetResponse().GetResponseStream())
                {
                    // GetTempFileName creates an empty file and returns its name. Appending .dll
                    // gives a second, new path, and the download is written there.
                    string tmpFile = Path.GetTempFileName() + ".dll";
                    using (FileStream fs = File.OpenWrite(tmpFile))
                    {
                        CommonUtils.CopyStream(responseStream, fs);
                    }
                    if (!Directory.Exists(_latestAssemblyFolder))
                    {
                        Directory.CreateDirectory(_latestAssemblyFolder);
                    }
                    // This overwrites any previously stored copy. The folder is created first
                    // because File.Copy does not create directories.
                    File.Copy(tmpFile, _latestAssemblyPath, true);
                    return true;
                }
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Failed to download latest assembly [{0}]", e, _assemblyName);
            }
            // Reached only when the request, the write or the copy threw.
            return false;
        }

        protected void LoadLatestAssembly()
        {
            try
            {
                // Locks on this instance's path string so that concurrent calls do not copy and
                // load the same file at once.
                lock (_latestAssemblyPath)
                {
                    if (File.Exists(_latestAssemblyPath))
                    {
                        _log.DebugFormat("Copy latest assembly to temp... [{0}]", _assemblyName);
                        // Loading from a temporary copy leaves the stored file unlocked, so a
                        // later download can overwrite it while this assembly stays loaded.
                        string tmpFile = Path.GetTempFileName() + _assemblyName;
                        File.Copy(_latestAssemblyPath, tmpFile);
                        _log.InfoFormat("Load latest assembly... [{0}]", _assemblyName);
                        var assembly = Assembly.LoadFile(tmpFile);
                        var latestAssemblyVersion = assembly.GetName().Version;
                        var installedAssemblyVersion = new Version(FileVersionInfo.GetVersionInfo(CommonUtils.ConvertToFullPath(_assemblyName)).FileVersion);
                        if (latestAssemblyVersion > installedAssemblyVersion)
                        {
                            LatestAssemblyLoaded(assembly);
                            _log.InfoFormat("Latest assembly loaded [{0}] [{1}]", _assemblyName, latestAssemblyVersion);
                        }
                        else
                        {
                            _log.WarnFormat("Don't use the found assembly as the installed one is newer [{0}] [{1}]", latestAssemblyVersion, installedAssemblyVersion);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Failed to load latest assembly [{0}]", e, _assemblyName);
            }
            // Set even when loading failed or was rejected, so the tick handler treats later
            // downloads as reloads.
            _latestAssemblyLoadAttempted = true;
        }
    }
}
