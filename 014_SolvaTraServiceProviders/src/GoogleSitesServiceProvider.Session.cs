/*
 * Session-level Google Sites operations: logging in by building a SitesRequest from the stored
 * credentials, creating a site as a workspace, reading the activity feed, and moving a page by
 * rewriting its parent link. Each public operation calls Login first, which does nothing once
 * IsLoggedIn is set, so the shared ServiceHolder and IsLoggedIn state carry the session between
 * calls. Logout clears both, so the next Login rebuilds the request. MoveFile retries failed
 * updates and logs out between attempts, so each retry starts from a fresh login.
 */
using System;
using System.Net;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using Google.GData.Client;
using Google.GData.Extensions;

using SolvaTra.Common.Objects;
using SolvaTra.CredentialManagement;

namespace SolvaTra.ServiceProviders
{
	public partial class GoogleSitesServiceProvider : AbstractServiceProvider
	{
		public override SolvaTraWorkspace CreateWorkspace(string workspaceName)
		{
			// An empty name is reported as ArgumentNullException as well; single-character names
			// pass this check and are rejected after the first log line.
			if (string.IsNullOrEmpty(workspaceName))
			{
				throw new ArgumentNullException("workspaceName");
			}

			Logger.Log("Preparing a new Google Sites workspace");

			if (workspaceName.Length == 1)
			{
				throw new ApplicationException("The workspace name is not valid for a site");
			}

			Login(Credentials);

			string domain = "site";
			// For an Apps account the site is posted under the text after the @ in the user name;
			// otherwise the literal feed segment "site" is used.
			if (CheckIsAppsAccount(Credentials.UserName))
			{
				domain = Credentials.UserName.Substring(Credentials.UserName.IndexOf("@") + 1);
			}

			// -- build the new site --
			Uri postUri = new Uri(string.Format("https://sites.google.com/feeds/{0}/{1}", SitesFeedType.Site.ToString().ToLower(), domain));

			SiteEntry siteEntry = new SiteEntry();
			siteEntry.Title = new AtomTextConstruct(AtomTextConstructElementType.Title, workspaceName);

			// A second Atom title element holding the local time is attached as an extension
			// element, alongside the Title set above.
			XmlDocument entryDOM = new XmlDocument();
			XmlNode newEntryTitle = entryDOM.CreateNode(XmlNodeType.Element, "title", "http://www.w3.org/2005/Atom");
			newEntryTitle.InnerText = DateTime.Now.ToString();
			siteEntry.ExtensionElements.Add(new XmlExtension(newEntryTitle));

			Stream timeStamp = null;
			SolvaTraWorkspace workspace;

			try
			{
				Logger.Log("Creating a new Google Sites workspace:");
				// The Insert response stream is parsed as an Atom feed; the workspace syncRoot
				// comes from the first link of its first entry, so an empty response fails on
				// indexing.
				timeStamp = ServiceHolder.Service.EntrySend(postUri, siteEntry, GDataRequestType.Insert);

				Logger.Log("    Reading the feed to find the workspace:");
				AtomFeed feed = new AtomFeed(postUri, ServiceHolder.Service);

				feed.Parse(timeStamp, AlternativeFormat.Atom);

				Logger.Log("    Closing timestamp:");
				timeStamp.Close();

				Logger.Log("    Creating the workspace:");
				workspace = new SolvaTraWorkspace();
				workspace.name = workspaceName;
				workspace.syncRoot = Utils.ExtractSimpleName(feed.Entries[0].Links[0].HRef.ToString());
			}
			catch (Exception e)
			{
				Logger.Log(string.Format("Got an exception in {0} while trying to create site workspace - {1}", MethodBase.GetCurrentMethod().Name, e));
				throw;
			}
			finally
			{
				// The finally block closes the stream when Parse or the workspace build throws; on
				// success it is closed a second time here.
				if (timeStamp != null)
				{
					timeStamp.Close();
				}
			}

			Logger.Log("Google Sites workspace created");

			return workspace;
		}

		/// <summary>
		/// The feed uses the page size of 100 and auto paging set in Login. Entries with no links,
		/// or whose link yields no item id, are left out of the result.
		/// </summary>
		public SolvaTraActivity[] GetActivities()
		{
			List<SolvaTraActivity> ret = new List<SolvaTraActivity>();

			Login(Credentials);

			FeedQuery query = new FeedQuery(BuildFeedUrl(SitesFeedType.Activity));
			AtomFeed feed = ServiceHolder.Service.Query(query);

			foreach (AtomEntry entry in feed.Entries)
			{
				SolvaTraActivity activity = new SolvaTraActivity();

				// The first author and first category are read without checks, so an entry lacking
				// either throws. Labels other than the three below leave activityType at its
				// default.
				activity.updatedBy = entry.Authors[0].Email;
				activity.updatedByName = entry.Authors[0].Name;
				activity.date = entry.Updated;

				string label = entry.Categories[0].Label;
				if (label == "delete")
				{
					activity.activityType = SolvaTraActivity.Type.DELETED;
				}
				else if (label == "page")
				{
					activity.activityType = SolvaTraActivity.Type.ADDED;
				}
				else if (label == "revision")
				{
					activity.activityType = SolvaTraActivity.Type.UPDATED;
				}

				if (entry.Links.Count != 0)
				{
					activity.itemId = Utils.ReadActivityItemIdFromActivityUri(entry.Links[0].HRef.ToString());
				}

				if (activity.itemId != null)
				{
					ret.Add(activity);
				}
			}

			return ret.ToArray();
		}

		public void Login(NetworkCredential userCredentials)
		{
			Logger.Log("Login to Google Sites requested");

			if (userCredentials == null)
			{
				throw new ArgumentNullException("userCredentials");
			}

			Logger.Log("Logging into Google Sites as " + userCredentials.UserName);
			Logger.Log("Already logged in: " + IsLoggedIn);

			// When already logged in, the passed credentials are ignored and Credentials is not
			// replaced.
			if (!IsLoggedIn)
			{
				Credentials = userCredentials;

				try
				{
					GDataCredentials gCred = new GDataCredentials(Credentials.UserName,
																	Credentials.Password);
					Logger.Log("Creating the Google Sites request settings");
					RequestSettings requestSettings = new RequestSettings("YOUR_APPLICATION_NAME", gCred);
					requestSettings.PageSize = 100;
					requestSettings.AutoPaging = true;

					ServiceHolder = new SitesRequest(requestSettings);
					Logger.Log("Google Sites request created");

					// Proxy setup and the page sync must both succeed before the session counts as
					// logged in; any failure resets ServiceHolder and IsLoggedIn and rethrows.
					ConfigureProxyAndService();
					SyncSitePages();

					IsLoggedIn = true;
				}
				catch (Exception e)
				{
					Logger.Log("GDataPhotoRequest failed to authenticate: " + e.Message);

					IsLoggedIn = false;
					ServiceHolder = null;
					throw;
				}
			}

			Logger.Log("Login to Google Sites finished");
		}

		public void Logout()
		{
			Logger.Log("Logging out from GoogleSites");
			IsLoggedIn = false;
			ServiceHolder = null;
			Logger.Log("Logged out from GoogleSites");
		}

		public override void MoveFile(SolvaTraFileMetadata fileMetadata, SolvaTraFolder sourceFolder, SolvaTraFolder targetFolder)
		{
			Logger.Log("Moving a file within Google Sites");

			if (fileMetadata == null)
			{
				throw new ArgumentNullException("fileMetadata");
			}
			if (sourceFolder == null)
			{
				throw new ArgumentNullException("sourceFolder");
			}
			if (targetFolder == null)
			{
				throw new ArgumentNullException("targetFolder");
			}

			// extract the folders root
			string sourceFolders = (string)sourceFolder.syncRoot;
			string targetFolders = (string)targetFolder.syncRoot;
			string fileRoot = (string)fileMetadata.syncRoot;

			// check that the root is the same
			if (!string.Equals(sourceFolders, targetFolders, StringComparison.OrdinalIgnoreCase)
				|| !string.Equals(fileRoot, sourceFolders, StringComparison.OrdinalIgnoreCase))
			{
				throw new ApplicationException("Can not move files between different sites");
			}

			ResolveFolderKey(sourceFolder);

			// Attempts continue while isValid allows a retry and leftTries is still above zero;
			// with MaxRetryCount 3, attempts run at 3, 2, 1 and 0, so up to four. A successful
			// Update leaves retry false and ends the loop.
			int leftTries = MaxRetryCount;
			while (true)
			{
				bool retry = false;

				Logger.Log("    Tries remaining: " + leftTries);
				Logger.Log(string.Format("       > Moving: {0} from {1} to {2}", fileMetadata.relativePath, sourceFolder.relativePath, targetFolder.relativePath));

				Login(Credentials);

				try
				{
					AtomEntry entry = ServiceHolder.Service.Get(fileMetadata.relativePath);

					// Every link whose rel is the Sites parent relation is pointed at the target
					// folder path before the entry is written back.
					int i = entry.Links.Count - 1;
					while (i >= 0)
					{
						string attribute = entry.Links[i].Rel;
						if (string.Equals(attribute, "http://schemas.google.com/sites/2008#parent"))
						{
							entry.Links[i].HRef = new AtomUri(targetFolder.relativePath);
						}
						i--;
					}
					ServiceHolder.Service.Update(entry);
				}
				catch (Exception e)
				{
					Logger.Log("WARNING: Got an exception while trying to move: " + e);
					retry = isValid(e, leftTries);
				}

				if (!retry || leftTries <= 0)
				{
					break;
				}

				Logger.Log("    Logging out before retrying");
				Logout();
				leftTries--;
			}
		}

		/// <summary>
		/// Search always throws for this provider.
		/// </summary>
		public override List<SolvaTraFileMetadata> Search(string query)
		{
			throw new InvalidOperationException("Search is not supported for Google Sites");
		}
	}
}
