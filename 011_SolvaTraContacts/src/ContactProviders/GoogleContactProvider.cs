/*
 * Supplies a Google account's contacts and contact groups as SolvaTraContact and
 * SolvaTraContactsGroup lists, and caches each list under a key built from the account user name.
 * On a cache miss the full feed is fetched from Google. On a hit whose stored timestamp is older
 * than the configured interval, only entries changed since that timestamp are asked for, deleted
 * ones included, and they are merged into the cached list by Id. Each cached list has a second
 * entry holding its last update time as a string. The async methods run the synchronous ones
 * through delegate BeginInvoke and report the result or the exception through the completed
 * events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;
using Google.Contacts;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using SolvaTra.Common.Config;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.SolvaTraCache;
using SolvaTra.Common.Utilities;
using NLog;
using SolvaTra.Contacts.Interfaces;
using Contact = Google.Contacts.Contact;
using Group = Google.Contacts.Group;

namespace SolvaTra.Contacts.ContactProviders
{
	/// <summary>
	/// Each instance works for one account, given by the credential passed to the constructor, and
	/// every cache key it builds starts with that account's user name.
	/// </summary>
	public class GoogleContactProvider : ISolvaTraContactProvider
	{
		#region Private Fields
		private const string RegistryApplicationKey = "SolvaTra";
		private const string RegistryApplicationName = "SolvaTra";
		private const string RegistryVersionValueName = "4.0";
		/// <summary>
		/// Key suffixes placed after the user name: one for the all-contacts list, one followed by
		/// a group id for a single group's contacts, and one for the groups list.
		/// </summary>
		private const string CacheKey1 = @"-AllContactsList";
		private const string CacheKey2 = @"-ContactsGroup-";
		private const string CacheKey3 = @"-AllContactsGroups";
		/// <summary>
		/// Suffix added to a data key to form the key of the entry that stores that data's last
		/// update time, written with DateTime.Now.ToString().
		/// </summary>
		private const string CacheKey4 = @"_LastUpdate";

		/// <summary>
		/// Backing delegates for the two completed events. The callbacks read them and invoke them
		/// once the background call has finished.
		/// </summary>
		private GetContactsCompletedEventHandler _getContactsCompleted;
		private GetContactGroupsCompletedEventHandler _getContactGroupsCompleted;
		/// <summary>
		/// Holds the contact and group lists together with their timestamp entries, so a later call
		/// can skip the full download.
		/// </summary>
		private readonly Cache _cache = Cache.CacheFactory();
		private readonly NetworkCredential _credential;
		/// <summary>
		/// Built once in the constructor and shared by every request this provider makes.
		/// </summary>
		private readonly RequestSettings _requestSettings;
		private readonly ContactsRequest _contactsRequest;

		#endregion //Private Fields

		#region events
		/// <summary>
		/// Occurs when GetContactsAsync is completed.
		/// </summary>
		public event GetContactsCompletedEventHandler GetContactsCompleted
		{
			// Synchronized on an instance method locks on this object, so adding and removing
			// handlers from different threads cannot lose a combine or remove.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_getContactsCompleted = (GetContactsCompletedEventHandler) Delegate.Combine(_getContactsCompleted, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_getContactsCompleted = (GetContactsCompletedEventHandler) Delegate.Remove(_getContactsCompleted, value);
			}
		}

		/// <summary>
		/// Occurs when GetContactGroupsAsync is completed.
		/// </summary>
		public event GetContactGroupsCompletedEventHandler GetContactGroupsCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_getContactGroupsCompleted = (GetContactGroupsCompletedEventHandler) Delegate.Combine(_getContactGroupsCompleted, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_getContactGroupsCompleted = (GetContactGroupsCompletedEventHandler) Delegate.Remove(_getContactGroupsCompleted, value);
			}
		}
		#endregion //events

	
		#region Public Properties

		/// <summary>
		/// Returns the name of the provider - the user name of the account
		/// </summary>
		public string ProviderName { [MethodImpl(MethodImplOptions.NoInlining)] get { return _credential.UserName; } }

		#endregion Public Properties

		#region Constructors

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="credential">The authentication crediental for Google account</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public GoogleContactProvider(NetworkCredential credential)
		{
			// Checks for null first, because the user name and password are read from the
			// credential on the next lines and in every cache key.
			ArgChecker.AssertArgNotNull(credential, nameof(credential));
			LoggerManager.Logger.Debug("GoogleContactProvider: Start");

			_credential = credential;

			var gdataCredentials = new GDataCredentials(_credential.UserName, _credential.Password);

			// With AutoPaging on, the GData library follows every page of a feed while Entries is
			// enumerated, so each conversion loop below sees the whole result and not only the
			// first page.
			_requestSettings = new RequestSettings("SolvaTra", gdataCredentials) { AutoPaging = true };
			_contactsRequest = new ContactsRequest(_requestSettings);
			LoggerManager.Logger.Debug("GoogleContactProvider: End");
		}

		#endregion //Constructors

		#region Public Use Functions

		/// <summary>
		/// Get Contacts - Synchronous mode
		/// </summary>
		/// <returns>List of contacts</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<SolvaTraContact> GetContacts()
		{
			// A null group selects the all-contacts list and its cache key.
			return GetContacts(null);
		}

		/// <summary>
		/// Get Contacts
		/// </summary>
		/// <returns>List of contacts</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<SolvaTraContact> GetContacts(SolvaTraContactsGroup group)
		{
			LoggerManager.Logger.Debug("GetContacts: Start");
			List<SolvaTraContact> solvaTraContacts;
			var updateCache = false;
			string solvaTraContactsGroupId = null;
			if (group != null)
			{
				// The cache key uses only the last path segment of the group Id, but the Google
				// query further down uses the full group.Id.
				solvaTraContactsGroupId = ExtractUniqueIdOfGroup(group.Id);
				LoggerManager.Logger.Debug("GetContacts: GroupId - " + solvaTraContactsGroupId);
			}
			var cacheKey = GetCacheKey(solvaTraContactsGroupId);

			//check the cache if we have the reslut in cache
			if (_cache.Contains(cacheKey, typeof(List<SolvaTraContact>)))
			{
				LoggerManager.Logger.Debug("GetContacts: We have contacts cached");
				// On a hit, the cached list is returned unchanged unless the refresh interval has
				// passed. In that case it is passed by ref to be merged with Google's changes.
				solvaTraContacts = (List<SolvaTraContact>) _cache.Get(cacheKey);
				LoggerManager.Logger.Debug("GetContacts: Got the cache");

				//if we are after the autoUpdate time, get the updates from google
				if (IsTimePassed(cacheKey))
				{
					LoggerManager.Logger.Debug("GetContacts: The autoupdate time has passed, get from google");
					// updateCache becomes false when Google returned no changes, so the cached
					// list and its timestamp are not written again here.
					updateCache = GetContactsFromGoogle(cacheKey, group, ref solvaTraContacts);
					LoggerManager.Logger.Debug("GetContacts: Got from google results: " + updateCache);
				}
			}
			else
			{
				LoggerManager.Logger.Debug("GetContacts: Cache is empty, we have to get from google");
				//get the result from google
				Feed<Contact> feed;
				// Neither branch catches exceptions from Google, so a failed request propagates to
				// the caller, or to EndInvoke in the async path.
				if (solvaTraContactsGroupId == null)  // we need all the groups - not specific group
				{
					LoggerManager.Logger.Debug("GetContacts: We dont have group - get all contacts from google");
					feed = _contactsRequest.GetContacts();
					LoggerManager.Logger.Debug("GetContacts: Got the feed");
					solvaTraContacts = GetSolvaTraContacts(feed);
					LoggerManager.Logger.Debug("GetContacts: Created the list");
					updateCache = true;
				}
				else //we have specific group to get
				{
					LoggerManager.Logger.Debug("GetContacts: We Have group");
					// "default" in the feed URI refers to the authenticated user's own contacts.
					var query = new ContactsQuery(ContactsQuery.CreateContactsUri("default")) { Group = group.Id };
					LoggerManager.Logger.Debug("GetContacts: We have the query");
					feed = _contactsRequest.Get<Contact>(query);
					LoggerManager.Logger.Debug("GetContacts: Got the feed with the group");
					solvaTraContacts = GetSolvaTraContacts(feed);
					LoggerManager.Logger.Debug("GetContacts: Created the list, with group");
					updateCache = true;
				}
			}

			// Reached after every full fetch and after a merge that found changes. It stores the
			// list and then a fresh timestamp, so the next call measures the interval from now.
			if (updateCache)
			{
				LoggerManager.Logger.Debug("GetContacts: Update Cache");
				// The entry is removed before Add, so the cache never keeps the old list next to
				// the new one.
				if (_cache.Contains(cacheKey, typeof(List<SolvaTraContact>)))
				{
					_cache.Remove(cacheKey);
				}
				LoggerManager.Logger.Debug("GetContacts: Remove cache");
				_cache.Add(cacheKey, solvaTraContacts, typeof(List<SolvaTraContact>), true);
				LoggerManager.Logger.Debug("GetContacts: Add cache");
				_cache.Remove(cacheKey + CacheKey4);
				_cache.Add(cacheKey + CacheKey4, DateTime.Now.ToString(), typeof(string), true);
				LoggerManager.Logger.Debug("GetContacts: Updated cache");
			}
			LoggerManager.Logger.Debug("GetContacts: End");
			return solvaTraContacts;
		}

		/// <summary>
		/// GetContactsAsync without specific group
		/// </summary>
		/// <param name="userToken">Asynchronous user token</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetContactsAsync(object userToken)
		{
			LoggerManager.Logger.Debug("GetContactsAsync (all contacts): Start");
			GetContactsAsync(null, userToken);
			LoggerManager.Logger.Debug("GetContactsAsync (all contacts): End");
		}


		/// <summary>
		/// Matches the signature of GetContacts(group), so BeginInvoke can run it on a thread pool
		/// thread.
		/// </summary>
		private delegate List<SolvaTraContact> AsyncGetContactsCaller(SolvaTraContactsGroup group);

		/// <summary>
		/// The Async function
		/// </summary>
		/// <param name="group"></param>
		/// <param name="userToken">Asynchronous user token</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetContactsAsync(SolvaTraContactsGroup group, object userToken)
		{
			LoggerManager.Logger.Debug("GetContactsAsync");
			var worker = new AsyncGetContactsCaller(GetContacts);
			// Returns at once. GetContacts runs on a pool thread, and GetContactsCallback receives
			// userToken through AsyncState and raises the event on that thread.
			worker.BeginInvoke(group, GetContactsCallback, userToken);
			LoggerManager.Logger.Debug("GetContactsAsync End");
		}

		/// <summary>
		/// Get the Contact groups - Synchronous mode
		/// </summary>
		/// <returns>List of contact groups</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<SolvaTraContactsGroup> GetContactGroups()
		{
			LoggerManager.Logger.Debug("GetContactGroups: Start");
			List<SolvaTraContactsGroup> groups;
			var updateCache = false;

			//check if we have it in the cache 
			if (_cache.Contains(_credential.UserName + CacheKey3, typeof(List<SolvaTraContactsGroup>)))
			{
				LoggerManager.Logger.Debug("GetContactGroups: We have the groups results in cache");
				groups = (List<SolvaTraContactsGroup>) _cache.Get(_credential.UserName + CacheKey3);
				LoggerManager.Logger.Debug("GetContactGroups: Get the groups from cache");

				//if we are after the autoUpdate time, get the updates from google
				if (IsTimePassed(_credential.UserName + CacheKey3))
				{
					LoggerManager.Logger.Debug("GetContactGroups: AutoUpdate time has passed, get from google");
					// A false result means Google reported no changed groups, and the cached
					// entries are left as they are.
					updateCache = GetGroupsFromGoogle(_credential.UserName + CacheKey3, ref groups);
					LoggerManager.Logger.Debug("GetContactGroups: Succesfully got from google: " + updateCache);
				}
			} else
			{
				LoggerManager.Logger.Debug("GetGroups: Cache is empty, have to get from google");
				//get all the groups from google
				var feed = _contactsRequest.GetGroups();
				LoggerManager.Logger.Debug("GetGroups: Got the feed from google");
				groups = GetSolvaTraContactGroups(feed);
				LoggerManager.Logger.Debug("GetGroups: Created group list");
				updateCache = true;
			}

			// This path writes the timestamp before the list. GetContacts writes them in the
			// opposite order.
			if (updateCache)
			{
				LoggerManager.Logger.Debug("GetGroups: Updateing cache");
				_cache.Remove(_credential.UserName + CacheKey3 + CacheKey4);
				_cache.Add(_credential.UserName + CacheKey3 + CacheKey4, DateTime.Now.ToString(), typeof(string), true);
				LoggerManager.Logger.Debug("GetGroups: Updateing cache part 2");
				_cache.Remove(_credential.UserName + CacheKey3);
				_cache.Add(_credential.UserName + CacheKey3, groups, typeof(List<SolvaTraContactsGroup>), true);
				LoggerManager.Logger.Debug("GetGroups: Cache");
			}

			LoggerManager.Logger.Debug("GetGroups: End");
			return groups;
		}

		private delegate List<SolvaTraContactsGroup> AsyncGetContactGroupsCaller();

		/// <summary>
		/// Get the Contact groups - Asynchronous mode
		/// </summary>
		/// <param name="userToken">Asynchronous user token</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetContactGroupsAsync(object userToken)
		{
			LoggerManager.Logger.Debug("GetContactGroupsAsync");
			// The groups call takes no argument, so BeginInvoke receives only the callback and the
			// user token.
			var worker = new AsyncGetContactGroupsCaller(GetContactGroups);
			worker.BeginInvoke(GetContactGroupsCallback, userToken);
			LoggerManager.Logger.Debug("GetContactGroupsAsync: End");
		}
		#endregion Public Use Functions

			#region Private Methods
		/// <summary>
		/// Converts the google feed to SolvaTraContact
		/// </summary>
		/// <param name="contactsFeed">The given google feed</param>
		/// <returns>List of SolvaTraContact (from the given feed)</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static List<SolvaTraContact> GetSolvaTraContacts(Feed<Contact> contactsFeed)
		{
			LoggerManager.Logger.Debug("GetSolvaTraContacts: Start");
			var contacts = new List<SolvaTraContact>();

			// Each feed entry becomes one SolvaTraContact. Deleted is copied across so the
			// incremental merge can tell removals from updates.
			foreach (Contact gContact in contactsFeed.Entries)
			{
				//The values in the solvatracontact are being set
				var solvaTraContact = new SolvaTraContact
				{
					Id = gContact.Id,
					Name = gContact.Title,
					Updated = gContact.Updated,
					Deleted = gContact.Deleted
				};

				//go over all the emails and add them to the solvatracontact.
				foreach(EMail email in gContact.Emails)
				{
					// The email type is picked in order: Home wins over Work, and any email that
					// is neither is typed Other.
					var gEmail = new SolvaTraEmail { Address = email.Address };

					if (email.Home)
					{
						gEmail.SolvaTraEmailType = SolvaTraEmailTypes.Home;
					}
					else if (email.Work)
					{
						gEmail.SolvaTraEmailType = SolvaTraEmailTypes.Work;
					}
					else
					{
						gEmail.SolvaTraEmailType = SolvaTraEmailTypes.Other;
					}
					solvaTraContact.Emails.Add(gEmail);
				}

				//go over the groups and add them to the solvatracontact
				foreach (GroupMembership group in gContact.GroupMembership)
				{
					// The membership HRef is stored as the group Id, which has the same link form
					// that ExtractUniqueIdOfGroup splits.
					var solvaTraGroup = new SolvaTraContactsGroup { Id = group.HRef };
					solvaTraContact.GroupMembership.Add(solvaTraGroup);
				}
				contacts.Add(solvaTraContact);
			}
			LoggerManager.Logger.Debug("GetSolvaTraContacts: End");
			return contacts;
		}

		/// <summary>
		/// Converts the google group feeds to SolvaTraContactsGoups
		/// </summary>
		/// <param name="feed"></param>
		/// <returns>List of SolvaTraContactsGroups</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static List<SolvaTraContactsGroup> GetSolvaTraContactGroups(Feed<Group> feed)
		{
			LoggerManager.Logger.Debug("GetSolvaTraContactGroups: Start");
			var groups = new List<SolvaTraContactsGroup>();
			foreach (Group entry in feed.Entries)
			{
				// Deleted is kept, so the incremental merge can drop groups that Google reports as
				// deleted.
				groups.Add(new SolvaTraContactsGroup(entry.Title, entry.Updated, entry.Id, entry.Deleted));
			}

			LoggerManager.Logger.Debug("GetSolvaTraContactGroups: End");
			return groups;
		}

		/// <summary>
		/// Extract the id of the group from the link
		/// </summary>
		/// <param name="link"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string ExtractUniqueIdOfGroup(string link)
		{
			// Keeps the text after the last '/'. For example, "a/b/6" gives "6", and a link with
			// no '/' is returned whole because LastIndexOf returns -1. A null link throws.
			return link.Substring(link.LastIndexOf(@"/") + 1);
		}

		/// <summary>
		/// After the Begin Invoke this function will be called
		/// </summary>
		/// <param name="result"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GetContactsCallback(IAsyncResult result)
		{
			LoggerManager.Logger.Debug("GetContactsCallback: Start");
			// The cast works because the IAsyncResult from a delegate BeginInvoke is an
			// AsyncResult, and AsyncDelegate hands back the same delegate that EndInvoke must be
			// called on.
			var asyncResult = (AsyncResult) result;
			var caller = (AsyncGetContactsCaller) asyncResult.AsyncDelegate;
			var userToken = asyncResult.AsyncState;
			var eventArgs = new GetContactsCompletedEventArgs(null);
			eventArgs.UserToken = userToken;

			Exception error = null;

			try
			{
				LoggerManager.Logger.Debug("GetContactsCallback: try");
				// EndInvoke returns GetContacts' list, or rethrows any exception it raised on the
				// worker thread.
				eventArgs.Contacts = caller.EndInvoke(result);
				LoggerManager.Logger.Debug("GetContactsCallback: got eventargs");
			}
			catch (Exception exception)
			{
				error = exception;
			}
			finally
			{
				// The event is raised in the finally block whether the call failed or not. On
				// failure, Contacts stays unset and Errors holds the exception.
				if (error != null)
				{
					LoggerManager.Logger.Debug("GetContactsCallback: got exception: " + error.Message);
					eventArgs.Errors = error;
				}
				// With no subscribers, the result and any error are not passed on anywhere.
				if (_getContactsCompleted != null)
				{
					LoggerManager.Logger.Debug("GetContactsCallback: Invoke GetContactsCompleted");
					_getContactsCompleted(this, eventArgs);
				}
			}

			LoggerManager.Logger.Debug("GetContactsCallback: End");
		}

		/// <summary>
		/// Check cache's time
		/// </summary>
		/// <param name="cacheKey"></param>
		/// <returns>True if the time has passed, false otherwise</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsTimePassed(string cacheKey)
		{
			LoggerManager.Logger.Debug("IsTimePassed: Start");
			// The interval is in minutes. An empty setting is replaced by 240 and saved back, and
			// a value that is not an integer makes Convert.ToInt32 throw.
			string timeToUpdateValue = ConfigManager.GetSetting(ConfigManager.SettingName.AutoUpdateSyncDataTimeInMin);
			LoggerManager.Logger.Debug("IsTimePassed: AutoUpdate setting - " + timeToUpdateValue);
			int timeToUpdate;
			if (string.IsNullOrEmpty(timeToUpdateValue))
			{
				timeToUpdate = 240;
				ConfigManager.SetSetting(ConfigManager.SettingName.AutoUpdateSyncDataTimeInMin, timeToUpdate.ToString());
				LoggerManager.Logger.Debug("IsTimePassed: AutoUpdate setting was empty, set the default");
			}
			else
			{
				timeToUpdate = Convert.ToInt32(timeToUpdateValue);
			}

			var cacheUpdateTime = string.Empty;
			if (_cache.Contains(cacheKey + CacheKey4, typeof(string)))
			{
				cacheUpdateTime = _cache.Get(cacheKey + CacheKey4).ToString();
			}
			LoggerManager.Logger.Debug("IsTimePassed: Cache's updated time - " + cacheUpdateTime);

			bool isTimePassed;
			DateTime dateLastUpdate;
			// A missing or unparsable timestamp counts as expired, which forces a refresh.
			if (DateTime.TryParse(cacheUpdateTime, out dateLastUpdate))
			{
				LoggerManager.Logger.Debug("IsTimePassed: TryParse");
				var timeToUpdateDate = dateLastUpdate.AddMinutes(timeToUpdate);
				// Example: last update at 10:00 with 240 minutes gives 14:00. At 14:01, 14:00 is
				// earlier than now, CompareTo returns -1 (Earlier), and the result is true. At
				// exactly 14:00 it returns 0, which is not yet expired.
				isTimePassed = (timeToUpdateDate.CompareTo(DateTime.Now) == (int) DateComparisonResult.Earlier);
			}
			else
			{
				isTimePassed = true;
			}

			LoggerManager.Logger.Debug("IsTimePassed: is time passed - " + isTimePassed);
			LoggerManager.Logger.Debug("IsTimePassed: End");
			return isTimePassed;
		}

		/// <summary>
		/// Get the updated contacts from google
		/// </summary>
		/// <param name="cacheKey"></param>
		/// <param name="group"></param>
		/// <param name="solvaTraContacts"></param>
		/// <returns>true if successfully got from google, false otherwise</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool GetContactsFromGoogle(string cacheKey, SolvaTraContactsGroup group, ref List<SolvaTraContact> solvaTraContacts)
		{
			LoggerManager.Logger.Debug("GetContactsFromGoogle: Start");
			var sucessfulUpdate = true;

			var cacheUpdateTimeValue = string.Empty;
			if (_cache.Contains(cacheKey + CacheKey4, typeof(string)))
			{
				cacheUpdateTimeValue = _cache.Get(cacheKey + CacheKey4).ToString();
			}
			LoggerManager.Logger.Debug("GetContactsFromGoogle: Cache's updated time - " + cacheUpdateTimeValue);

			DateTime cacheUpdateTime;
			// If the timestamp cannot be parsed, no query runs, the list stays as it was, true is
			// returned, and a fresh timestamp is still written below.
			if (DateTime.TryParse(cacheUpdateTimeValue, out cacheUpdateTime))
			{
				LoggerManager.Logger.Debug("GetContactsFromGoogle: TryParse");
				// A group's list asks only for that group's contacts, as its first fetch does.
				var query = new ContactsQuery(ContactsQuery.CreateContactsUri("default")) { Group = group == null ? null : group.Id };
				// The stored local time is converted to UTC before it is sent as the start date.
				// ShowDeleted makes Google include removed contacts, flagged Deleted.
				query.StartDate = cacheUpdateTime.ToUniversalTime();
				query.ShowDeleted = true;

				var contactsFeed = _contactsRequest.Get<Contact>(query);
				LoggerManager.Logger.Debug("GetContactsFromGoogle: Executed Query");
				var feedContacts = GetSolvaTraContacts(contactsFeed);
				LoggerManager.Logger.Debug("GetContactsFromGoogle: Created the list");
				LoggerManager.Logger.Debug("GetContactsFromGoogle: Number of contacts from google - " + feedContacts.Count);

				// Worked merge: cached [A, B] and feed [B changed, C deleted, D] give [A, B
				// changed, D]. B is replaced, C has no match and is deleted so it is skipped, and
				// D is appended.
				if (feedContacts.Count != 0)
				{
					foreach (var gContact in feedContacts)
					{
						var updateCache = true;
						foreach (var oContact in solvaTraContacts)
						{
							// Contacts are matched by Id. A changed contact replaces the cached
							// one, a deleted one is only removed, and an unmatched one that is
							// not deleted is appended. The break right after Remove keeps the
							// enumerator from being used once the list has changed.
							if (oContact.Id == gContact.Id)
							{
								solvaTraContacts.Remove(oContact);
								if (!gContact.Deleted)
								{
									solvaTraContacts.Add(gContact);
								}
								updateCache = false;
								break;
							}
						}

						if (updateCache && !gContact.Deleted)
						{
							solvaTraContacts.Add(gContact);
						}
					}
				}
				else
				{
					// An empty feed means nothing changed since the timestamp. The caller then
					// skips rewriting the list, but the timestamp below is still renewed.
					sucessfulUpdate = false;
				}
			}

			LoggerManager.Logger.Debug("GetContactsFromGoogle: Update the cache's time");
			// The timestamp is renewed on every path through this method, so the next refresh
			// check counts the interval from this call.
			_cache.Remove(cacheKey + CacheKey4);
			_cache.Add(cacheKey + CacheKey4, DateTime.Now.ToString(), typeof(string), true);
			LoggerManager.Logger.Debug("GetContactsFromGoogle: Updated the cache's time");
			LoggerManager.Logger.Debug("GetContactsFromGoogle: End");

			return sucessfulUpdate;
		}

		/// <summary>
		/// Gets the updated groups from google
		/// </summary>
		/// <param name="cacheKey"></param>
		/// <param name="groups"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool GetGroupsFromGoogle(string cacheKey, ref List<SolvaTraContactsGroup> groups)
		{
			LoggerManager.Logger.Debug("GetGroupsFromGoogle: Start");
			var sucessfulUpdate = true;

			var cacheUpdateTimeValue = string.Empty;
			if (_cache.Contains(cacheKey + CacheKey4, typeof(string)))
			{
				cacheUpdateTimeValue = _cache.Get(cacheKey + CacheKey4).ToString();
			}
			LoggerManager.Logger.Debug("GetGroupsFromGoogle: Cache updated time - " + cacheUpdateTimeValue);

			DateTime cacheUpdateTime;
			// Unlike the contacts refresh, this method leaves the timestamp untouched when it
			// cannot be parsed, because the update at the end of this block is skipped.
			if (DateTime.TryParse(cacheUpdateTimeValue, out cacheUpdateTime))
			{
				LoggerManager.Logger.Debug("GetGroupsFromGoogle: TryParse");
				var query = new GroupsQuery(GroupsQuery.CreateGroupsUri("default"));
				// The parsed time is passed as it is, without the UTC conversion used in the
				// contacts refresh.
				query.StartDate = cacheUpdateTime;
				query.ShowDeleted = true;

				var groupsFeed = _contactsRequest.Get<Group>(query);
				LoggerManager.Logger.Debug("GetGroupsFromGoogle: Executed Query");
				var feedGroups = GetSolvaTraContactGroups(groupsFeed);
				LoggerManager.Logger.Debug("GetGroupsFromGoogle: Number of groups from google - " + feedGroups.Count);

				// The merge rule is the same as for contacts. An empty feed returns false, and
				// GetContactGroups then leaves the cached groups and its own timestamp write
				// alone.
				if (feedGroups.Count != 0)
				{
					foreach (var gGroup in feedGroups)
					{
						var updateCache = true;
						foreach (var oGroup in groups)
						{
							// Same merge rule as for contacts: groups are matched by Id, replaced
							// when changed, dropped when deleted, and appended when new and not
							// deleted.
							if (oGroup.Id == gGroup.Id)
							{
								groups.Remove(oGroup);
								if (!gGroup.Deleted)
								{
									groups.Add(gGroup);
								}
								updateCache = false;
								break;
							}
						}

						if (updateCache && !gGroup.Deleted)
						{
							groups.Add(gGroup);
						}
					}
				}
				else
				{
					sucessfulUpdate = false;
				}

				LoggerManager.Logger.Debug("GetGroupsFromGoogle: Update the cache's time");
				_cache.Remove(cacheKey + CacheKey4);
				_cache.Add(cacheKey + CacheKey4, DateTime.Now.ToString(), typeof(string), true);
				LoggerManager.Logger.Debug("GetGroupsFromGoogle: Updated the cache's time");
			}

			LoggerManager.Logger.Debug("GetGroupsFromGoogle: End");
			return sucessfulUpdate;
		}

		/// <summary>
		/// Get the Cache key
		/// </summary>
		/// <param name="contactGroupId"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetCacheKey(string contactGroupId)
		{
			// Example: user name "u" gives "u-AllContactsList" with no group, and
			// "u-ContactsGroup-6" for group id "6".
			return contactGroupId == null
				? _credential.UserName + CacheKey1
				: _credential.UserName + CacheKey2 + contactGroupId;
		}

		#endregion Private Methods

		#region EventPatternHandlings

		/// <summary>
		/// After the Begin Invoke this function will be called
		/// </summary>
		/// <param name="result"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GetContactGroupsCallback(IAsyncResult result)
		{
			LoggerManager.Logger.Debug("GetContactGroupsCallback: Start");
			var asyncResult = (AsyncResult) result;
			var caller = (AsyncGetContactGroupsCaller) asyncResult.AsyncDelegate;
			var userToken = asyncResult.AsyncState;
			var eventArgs = new GetContactGroupsCompletedEventArgs(null);
			eventArgs.UserToken = userToken;
			Exception error = null;

			try
			{
				// EndInvoke rethrows any exception from GetContactGroups on this pool thread,
				// where the catch below captures it.
				eventArgs.Groups = caller.EndInvoke(result);
				LoggerManager.Logger.Debug("GetContactGroupsCallback: Got the caller.EndInvoke");
			}
			catch (Exception exception)
			{
				LoggerManager.Logger.Debug("GetContactGroupsCallback: Exception: " + exception.Message);
				error = exception;
			}
			finally
			{
				if (error != null)
				{
					eventArgs.Errors = error;
				}
				// As with contacts, the event fires even after an error, carrying the exception in
				// Errors while Groups stays unset.
				if (_getContactGroupsCompleted != null)
				{
					LoggerManager.Logger.Debug("GetContactGroupsCallback: Invoke GetContactsCompleted");
					_getContactGroupsCompleted(this, eventArgs);
				}
			}
			LoggerManager.Logger.Debug("GetContactGroupsCallback: End");
		}

		#endregion EventPatternHandlings

		#region Nested type: DateComparisonResult
		/// <summary>
		/// The values match the -1, 0 and 1 that DateTime.CompareTo gives, which IsTimePassed
		/// compares against.
		/// </summary>
		private enum DateComparisonResult
		{
			Earlier = -1,
			Later = 1,
			TheSame = 0
		}
		#endregion
	}
}
