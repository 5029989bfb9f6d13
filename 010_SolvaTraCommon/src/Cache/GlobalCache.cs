/*
 * Keeps server URLs, a list of network id/name pairs and the last used Producteev project in
 * GlobalCache.xml under the app data folder. Property getters load the file lazily on first
 * access. Setters rewrite the whole file from the in-memory fields, so each setter loads the file
 * first to keep the values it is not changing. A FileSystemWatcher on the file clears the loaded
 * flag when the file is created or written, so the next access reloads it. It also restarts a
 * one-shot 300 ms timer whose callback raises GlobalCacheChangedEventArgs through the shared
 * context, and Dispose stops both the watcher and the timer.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Context;
using System.Collections.Generic;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Objects.Producteev;

namespace SolvaTra.Common.Cache
{
	/// <summary>
	/// Owners must call Dispose, or the watcher and timer stay alive.
	/// </summary>
	public sealed class GlobalCache : IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The file name must match the watcher filter in the constructor, or external edits go
		/// unnoticed.
		/// </summary>
		private static readonly string _cacheFileName = Path.Combine(CommonUtils.AppDataPath, "GlobalCache.xml");

		#region --- Fields ---

		/// <summary>
		/// Not readonly because Dispose sets it to null.
		/// </summary>
		private FileSystemWatcher _watcher;
		/// <summary>
		/// Used as a one-shot timer: each file event pushes its due time back instead of queuing
		/// another callback.
		/// </summary>
		private readonly Timer _raiseEventTimer;
		/// <summary>
		/// Stays false until a load finds the file and parses it without error, and the watcher
		/// sets it back to false.
		/// </summary>
		private bool _cacheLoaded;
		private string[] _serverUrls;
		private Tuple<string, string>[] _networks;	//item1:id, item2:name
		/// <summary>
		/// Filled from the file only when the stored project has all of Id, Name and NetworkId.
		/// </summary>
		private ProducteevProject _lastUsedProducteevProject;
		
		#endregion

		public GlobalCache()
		{
			// This constructor leaves the timer stopped until Change is called in
			// OnCacheFileChanged.
			_raiseEventTimer = new Timer(RaiseCacheChanged);
			
			_watcher = new FileSystemWatcher(CommonUtils.AppDataPath, "GlobalCache.xml");
			// The Created handler matters because the file may not exist yet when the watcher
			// starts.
			_watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
			_watcher.Created += OnCacheFileChanged;
			_watcher.Changed += OnCacheFileChanged;
			_watcher.EnableRaisingEvents = true;
		}
		
		#region --- Properties ---

		public string[] ServerUrls
		{
			get
			{
				LoadCache();

				// A new empty array is returned when nothing was loaded, so callers never receive
				// null.
				return _serverUrls ?? new string[0];
			}
			set
			{
				// This is a reference comparison, so passing a new array with the same URLs still
				// saves, while passing the same instance back does nothing.
				if (_serverUrls != value)
				{
					// Loading first fills the networks and project from disk, so the save below
					// does not drop them.
					LoadCache();
					
					_serverUrls = value;
					SaveCache();
				}
			}
		}

		public Tuple<string, string>[] ProducteevNetworks
		{
			get
			{
				LoadCache();

				return _networks ?? new Tuple<string, string>[0];
			}
		}

		public ProducteevProject LastUsedProject
		{
			get
			{
				LoadCache();
				return _lastUsedProducteevProject;
			}
			set
			{
				// Unlike ServerUrls, this saves even when the same project is assigned again.
				LoadCache();
				_lastUsedProducteevProject = value;
				SaveCache();
			}
		}

		#endregion

		#region --- Private Methods ---

		private void LoadCache()
		{
			if (_cacheLoaded)
			{
				return;
			}

			using (var odc = new ODC("LoadGlobalCache"))
			{
				try
				{
					// When the file is missing, the flag stays false, so every later access checks
					// for it again and the fields keep their current values.
					if (File.Exists(_cacheFileName))
					{
						var cacheDoc = XDocument.Load(_cacheFileName);

						// ServerUrls
						var serverUrlsList = new List<string>();
						var urlsSubElement = cacheDoc.Root.GetElementOrNull("ServerUrls");
						if (urlsSubElement != null)
						{
							foreach (var urlElement in urlsSubElement.GetElementsOrEmpty("Url"))
							{
								serverUrlsList.Add(urlElement.Value);
							}
						}
						// Assigned even when the element is absent, so a file without ServerUrls
						// replaces any earlier list with an empty one.
						_serverUrls = serverUrlsList.ToArray();

						// Networks
						var networkSetList = new List<Tuple<string, string>>();
						var networksSubElement = cacheDoc.Root.GetElementOrNull("Networks");
						if (networksSubElement != null)
						{
							foreach (var networkElement in networksSubElement.GetElementsOrEmpty("Network"))
							{
								networkSetList.Add(Tuple.Create(networkElement.GetElementValueOrNull("Id"),
																	networkElement.GetElementValueOrNull("Name")));
							}
						}
						_networks = networkSetList.ToArray();

						// Default Project
						var projectSubElement = cacheDoc.Root.GetElementOrNull("DefaultProducteevProject");
						if (projectSubElement != null)
						{
							var projectId = projectSubElement.GetElementValueOrNull("Id");
							var projectName = projectSubElement.GetElementValueOrNull("Name");
							var projectNetworkId = projectSubElement.GetElementValueOrNull("NetworkId");
							// If any of the three values is missing, the field keeps whatever it
							// held before this load.
							if (projectId != null && projectName != null && projectNetworkId != null)
							{
								_lastUsedProducteevProject = new ProducteevProject(projectId, projectName, projectNetworkId);
							}
						}
						
						// Set only after every section is parsed, so an exception leaves the flag
						// false and the next access retries, though fields assigned before the
						// failure keep their new values.
						_cacheLoaded = true;
						odc.Successful = true;
					}
				}
				catch (Exception ex)
				{
					// Errors are logged and not rethrown, so getters still return the current
					// field values.
					_log.Error("Exception in load persistent cache", ex);
				}
			}
		}

		private void SaveCache()
		{
			using (var odc = new ODC("SaveGlobalCache"))
			{
				try
				{
					// The root name is not checked on load, which reads children only by name.
					var cacheDoc = new XElement("Cache");

					// ServerUrls
					if (!_serverUrls.IsNullOrEmpty())
					{
						// A null or empty list writes no element, and reloading such a file yields
						// an empty array.
						var urlsElement = new XElement("ServerUrls");
						foreach (var key in _serverUrls)
						{
							var url = new XElement("Url", key);
							urlsElement.Add(url);
						}
						cacheDoc.Add(urlsElement);
					}

					// Networks
					if (!_networks.IsNullOrEmpty())
					{
						var networksElement = new XElement("Networks");
						foreach (var network in _networks)
						{
							var element = new XElement("Network", new XElement("Id", network.Item1), new XElement("Name", network.Item2));
							networksElement.Add(element);
						}
						cacheDoc.Add(networksElement);
					}

					// Default Project
					if (_lastUsedProducteevProject != null)
					{
						var projectElement = new XElement("DefaultProducteevProject");
						projectElement.Add(new XElement("Id", _lastUsedProducteevProject.Id));
						projectElement.Add(new XElement("Name", _lastUsedProducteevProject.Name));
						projectElement.Add(new XElement("NetworkId", _lastUsedProducteevProject.NetworkId));
						cacheDoc.Add(projectElement);
					}

					// This replaces the whole file, and the write also fires the watcher, so the
					// instance reloads and raises the changed event about 300 ms later.
					cacheDoc.Save(_cacheFileName);
					odc.Successful = true;
				}
				catch (Exception ex)
				{
					_log.Error("Exception in save cache", ex);
				}
			}
		}

		private void OnCacheFileChanged(object sender, FileSystemEventArgs e)
		{
			// Forces the next property access to read the file again.
			_cacheLoaded = false;
			// Each event resets the due time, so events at 0 ms and 200 ms raise a single
			// notification at about 500 ms.
			_raiseEventTimer.Change(300, Timeout.Infinite);
		}

		private void RaiseCacheChanged(object state)
		{
			try
			{
				// This runs on a timer thread, and the catch keeps an exception from escaping the
				// timer callback, which would end the process.
				SolvaTraContext.Context.InvokeAsync(this, new GlobalCacheChangedEventArgs());
			}
			catch (Exception ex)
			{
				_log.Error("Failed to raise GlobalCacheChangedEventArgs", ex);
			}
		}

		#endregion

		public void Dispose()
		{
			// The handlers are removed before disposing, so no file event reaches the instance
			// during teardown.
			_watcher.Created -= OnCacheFileChanged;
			_watcher.Changed -= OnCacheFileChanged;
			_watcher.SafeDispose(true);
			_watcher = null;
			_raiseEventTimer.SafeDispose(true);
		}
	}
}
