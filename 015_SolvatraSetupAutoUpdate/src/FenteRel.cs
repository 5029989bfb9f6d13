/*
 * Periodically asks an RSS-fed updater whether a newer version exists and, when one is found,
 * raises OnUpdateAvailable with the version string and an opaque task object. The caller passes
 * that same object back to Download, which forwards the updater's progress, completion and error
 * callbacks to this class's events, and then to Install, which hands it to the updater. The
 * last-check time is kept in configuration through ConfigManager rather than in a field, so it
 * outlives the process and throttles repeat notifications. Dispose stops the timer and drops
 * update listeners.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using Solvatra.Setup.AutoUpdate;
using DotUpdater;
using Microsoft.ApplicationBlocks.Updater;
using SolvaTra.Common.Config;
using SolvaTra.Common.Log;
using SolvaTra.Common.Utilities;

namespace Solvatra.Setup.AutoUpdate
{
	/// <summary>
	/// Checks for SolvaTra updates and alerts user about such updates.
	/// </summary>
	public class FenteRel : IDisposable
	{
		#region events

		/// <summary>
		/// Download progress event
		/// </summary>
		public event Action<long, long> OnProgress;

		/// <summary>
		/// Download completed successfuly event
		/// </summary>
		public event Action OnDownloadCompleted;

		/// <summary>
		/// Download fail event
		/// </summary>
		public event Action<Exception> OnDownloadFail;

		/// <summary>
		/// Update encountered event
		/// </summary>
		/// <remarks>
		/// While a receiver handles this event, further timer checks are skipped.
		/// </remarks>
		public event Action<string, object> OnUpdateAvailable;
		#endregion

		#region Members
		/// <summary>
		/// Shared by the timer callback and the public methods; configured once in the constructor
		/// with the logger, downloader, MSI processor, feed address and app-data path.
		/// </summary>
		private readonly Updater _updater;

		/// <summary>
		/// To enter or not to enter on timer
		/// </summary>
		private bool newUpdateAvailable = false;

		/// <summary>
		/// Automatic update timer
		/// </summary>
		private Timer _updateTimer;

		#endregion


		#region Overrides

		/// <summary>
		/// c'tor 
		/// </summary>
		/// <param name="lastChecked">When check occurred last time</param>
		/// <param name="automaticUpdateTime">How often to check</param>
		/// <param name="rssUrl">Where to check</param>
		public FenteRel(DateTime? lastChecked, TimeSpan automaticUpdateTime, string rssUrl)
		{
			ArgChecker.AssertArgNotNullOrEmpty(rssUrl, "rssUrl");

			LoggerManager.Logger.Info("AutoUpdateText1Msg", automaticUpdateTime, rssUrl);

			var proxy = ConfigManager.GetProxy();

			// The process-wide default proxy is replaced only when configuration supplies one;
			// otherwise the existing default stays.
			if (proxy != null)
			{
				WebRequest.DefaultWebProxy = proxy;
			}

			_updater = new Updater(new UpdaterLogger(), new Katersoft.Downloaders.HttpDownloader(), new NewMsiCmdLineProcessor(), rssUrl);
			_updater.AppDataPath = Path.Combine(CommonUtilities.AppDataPath, "Setup");

			LastTimeChecked = lastChecked;

			// A due time of zero runs the first check immediately on a thread-pool thread, then
			// again every automaticUpdateTime.
			_updateTimer = new Timer(state =>
			{
				if (newUpdateAvailable)
				{
					return;
				}

				try
				{
					object updateObject;

					string update = GetUpdatedVersion(out updateObject);

					if (!string.IsNullOrEmpty(update))
					{
						if (LastTimeChecked != null)
						{
							// The time is compared only after an update is found. Example: with a
							// one-hour interval and a last check 50 minutes ago, 50 min is under
							// 59 min 50 s, so the tick returns without notifying; the 10-second
							// margin keeps a tick that arrives slightly early from being
							// suppressed.
							TimeSpan? dif = DateTime.Now - LastTimeChecked;
							
							if (dif != null && dif < (automaticUpdateTime - TimeSpan.FromSeconds(10)))
							{
								return;
							}
						}

						// With no subscriber the check time is still recorded below, so the same
						// update is not offered again until a full interval has passed.
						if (OnUpdateAvailable != null)
						{
							newUpdateAvailable = true;

							try
							{
								OnUpdateAvailable(update, updateObject);
							}
							finally
							{
								newUpdateAvailable = false;
							}
						}

						// Written only when an update was found; ticks that find nothing leave the
						// stored time as it was.
						LastTimeChecked = DateTime.Now;
					}
				}
				catch (Exception exc)
				{
                    LoggerManager.Logger.Error("AutoUpdateText2Msg", exc);
				}
			}, null, TimeSpan.Zero, automaticUpdateTime);
		}

		/// <summary>
		/// Sends the updater's warnings and exceptions to the application log before delegating to
		/// the base behaviour.
		/// </summary>
		private sealed class UpdaterLogger : Logger
		{
			public override void LogWarning(string message)
			{
                LoggerManager.Logger.Warn("AutoUpdateText3Msg", message);
				base.LogWarning(message);
			}

			public override void LogException(Exception exception)
			{
                LoggerManager.Logger.Error("AutoUpdateText4Msg", exception);
				base.LogException(exception);
			}

			public override void LogAndThrowException(Exception exception)
			{
                LoggerManager.Logger.Error("AutoUpdateText5Msg", exception);
				base.LogAndThrowException(exception);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Read from and written to the LastTimeChecked setting on every access; a missing or
		/// unparsable value reads as null, and assigning null leaves the stored value unchanged.
		/// </summary>
		public DateTime? LastTimeChecked
		{
			get
			{
                string settingValue = ConfigManager.GetSetting(ConfigManager.SettingName.LastTimeChecked);
                if (!string.IsNullOrEmpty(settingValue))
                {
                    DateTime result;
                    if (CommonUtilities.DateTimeTryParse(settingValue, out result))
                    {
                        return result;
                    }
                }

                return null;
			}

			set
			{
                if(value != null)
                    ConfigManager.SetSetting(ConfigManager.SettingName.LastTimeChecked, value.Value.ToSolvaTraString());
			}
		}
		#endregion

		#region Public interface

		/// <summary>
		/// Retrieves available version
		/// </summary>
		public string GetUpdatedVersion(out object updateObj)
		{
			// A null task means no update is available; otherwise the task itself becomes
			// updateObj, to be passed back to Download and Install.
			var task = _updater.CheckForUpdates();

			if (task == null)
			{
				updateObj = null;
				return null;
			}

			updateObj = task;

			return task.Version;
		}

		/// <summary>
		/// Download the new product
		/// </summary>
		/// <returns>True if download successful, false otherwise</returns>
		public bool Download(object updateObj)
		{
			var updaterTask = ArgChecker.AssertArgOfType<UpdaterTask>(updateObj, "updateObj");
			if (updaterTask != null)
			{
				try
				{
					// An already downloaded task reports completion synchronously and returns true
					// without starting another download.
					if (updaterTask.Downloaded)
					{
						if (OnDownloadCompleted != null)
						{
							OnDownloadCompleted();
						}

						return true;
					}

					// The handlers are attached before BeginDownload so no early progress or
					// completion callback is missed.
					_updater.OnDownloadCompleted += (o, args) =>
						                                {
						                                    if (OnDownloadCompleted != null)
						                                    {
                                                                OnDownloadCompleted();
						                                    }
						                                };

					_updater.OnDownloadError += (o, args) =>
					{
						LoggerManager.Logger.Error("AutoUpdateText6Msg", args.Exception);

						if (OnDownloadFail != null)
						{
							OnDownloadFail(args.Exception);
						}
					};

					_updater.OnDownloadProgress += (o, args) =>
						                               {
						                                   if (OnProgress != null)
						                                   {
						                                       OnProgress(args.BytesTransferred, args.BytesTotal);
						                                   }
						                               };

					_updater.BeginDownload(updaterTask);
				}
				catch (Exception exc)
				{
                    LoggerManager.Logger.Error("AutoUpdateText7Msg", exc);
				}
			}

			// False covers both a download that was started, whose outcome arrives later through
			// OnDownloadCompleted or OnDownloadFail, and one that failed to start.
			return false;
		}

		/// <summary>
		/// User selected to update
		/// </summary>
		public void Install(object updateObj)
		{
			var updaterTask = ArgChecker.AssertArgOfType<UpdaterTask>(updateObj, "updateObj");
			if (updaterTask != null)
			{
				_updater.Install(updaterTask);
			}
            else
            {
                throw new ApplicationException("Didn't manage to download latest update under expected time");
            }
		}

		/// <summary>
		/// Stop ongoing updates and release resources
		/// </summary>
		public void Dispose()
		{
			// Listeners are cleared first, so a tick already running finds no subscriber and does
			// not notify.
			OnUpdateAvailable = null;
			if (_updateTimer != null)
			{
				_updateTimer.Dispose();
				_updateTimer = null;
			}
		}
		#endregion
	}
}
