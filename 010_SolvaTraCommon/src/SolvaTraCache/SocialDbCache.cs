using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

using System.Data;
using System.Threading;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.FeedItems;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.SolvaTraCache
{
    /// <summary>
    /// This is a SQLite-backed cache of social contacts and feeds. Contact rows are keyed by Email,
    /// Name and provider Type, and feed rows by Type and SocialId. Reads are synchronous and return
    /// null on failure. The contact writers queue their work on the thread pool.
    /// </summary>
    public static class SocialDbCache
    {
        #region Cache social contact
        /// <summary>
        /// Retrieve social contact cached in DB
        /// </summary>
        /// <param name="email">The contact email</param>
        /// <param name="name">The contact display name</param>
        /// <param name="providerName">social provider name</param>
        /// <param name="maxCacheTime">max cache validate time</param>
        /// <param name="socialId">cached provider id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SolvaTraSocialContact GetSocialContact(string email, string name, string providerName, TimeSpan maxCacheTime, out string socialId, out bool active)
        {
            socialId = null;
            active = false;
            try
            {
                DBCache sq = new DBCache();
                Dictionary<string, object> dic = new Dictionary<string, object>()
                {
                    {"Email",email}, 
                    {"Name",name}, 
                    {"Type",providerName}, 
                };
                DataTable dt = sq.Select("SELECT SocialContact,SocialId,CacheUpdateTime,Active FROM SocialContact where Email=@Email and Name=@Name and Type=@Type", dic);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The out values are taken from the row even when the contact is stale and
                    // null is returned. This lets callers reuse the known SocialId and active
                    // state.
                    return GetContactFromRow(dt.Rows[0], maxCacheTime, out socialId, out active);
                }
            }
            catch (Exception e)
            {
                LoggerManager.Logger.Error("Error Retrieve SocialContact", e, email, providerName);
            }

            // Null means no row, a stale or empty cache entry, or a failure that has been logged.
            // Callers cannot tell these apart.
            return null;
        }

        /// <summary>
        /// Cache social contact in db
        /// </summary>
        /// <param name="socialContact">the social contact to cache</param>
        /// <param name="name">emailmame</param>
        /// <param name="email">email address</param>
        /// <param name="provider">provider name</param>
        /// <param name="active">whether it is ac active connection</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CacheSocialContactInDb(SolvaTraSocialContact socialContact, string email, string name,
            string provider, bool active = false, string socialId = null)
        {
            // The write runs on a thread pool thread, so this method returns before anything is
            // stored and callers cannot see failures. Errors are only logged.
            ThreadPool.QueueUserWorkItem(e =>
            {
                try
                {
                    // An explicit socialId takes precedence over the contact's own id. This
                    // fallback must run before the comparison with the stored row below.
                    if (socialContact != null && socialId == null)
                    {
                        socialId = socialContact.SocialId;
                    }

                    DBCache sc = new DBCache();
                    DataTable dt =
                        sc.Select(
                            "SELECT Active,SocialId FROM SocialContact where Email=@Email and Name=@Name and Type=@Type",
                            new Dictionary<string, object>() { { "Email", email }, { "Name", name }, { "Type", provider } });
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        DataRow row = dt.Rows[0];
                        if ((bool)row["Active"])
                        {
                            // An active cached row is overwritten only when the caller marks this
                            // write as active, or when the new contact has the same SocialId as
                            // the stored row. Otherwise an inactive result would replace an active
                            // connection, so the write is skipped.
                            if (active || (socialContact != null && (row["SocialId"] as string == socialId)))
                            {
                                // Once an active row is kept, it stays active even if the caller
                                // passed false.
                                active = true;
                            }
                            else
                            {
                                LoggerManager.Logger.Debug("Overlap cached active social contact with inactive one", email, provider);
                                return;
                            }
                        }
                    }

                    // A null contact clears SocialContact and SocialName but still updates the id,
                    // the time and the active flag.
                    byte[] serContact = null;
                    var socialname = (string)null;
                    if (socialContact != null)
                    {
                        serContact = SerializationHelper.Serialize(SerializeMode.Binary, socialContact);
                        socialname = socialContact.SocialUserName;
                    }

                    // This is UPDATE only. When no row matches Email, Name and Type, nothing is
                    // written and no row is created.
                    sc.NonQuery("UPDATE SocialContact SET SocialId=@SocialId,SocialName=@SocialName,SocialContact=@SocialContact,CacheUpdateTime=@CacheUpdateTime,Active=@Active where Email=@Email and Name=@Name and Type=@Type",
                        new Dictionary<string, object>()
						{
							{"Email",email}, 
							{"Name",name},
                            {"Type",provider},
                            {"SocialId",socialId},
                            {"SocialName",socialname},
                            {"SocialContact",serContact},
                            {"CacheUpdateTime",DateTime.UtcNow},
							{"Active",active}
						});
                    LoggerManager.Logger.Debug("Social Contact cached.", email, provider);
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Error("Error Cache SocialContact", ex, email, provider);
                }
            });
        }

        /// <summary>
        /// Cache a social contact
        /// <remarks>due to the limitation of internal current design,
        /// this cache only works for current user's social contact cache.</remarks>
        /// </summary>
        /// <param name="socialContact">the social contact to cache</param>
        /// <param name="sender">the email sender that contact belongs to</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CacheSocialContact(SolvaTraEmailSender sender, SolvaTraSocialContact socialContact)
        {
            // Null input is rejected before queueing, so the background work never sees a null
            // sender or contact.
            if (sender == null || socialContact == null) { return; }
            ThreadPool.QueueUserWorkItem(e =>
            {
                try
                {
                    DBCache sc = new DBCache();
                    byte[] serContact = SerializationHelper.Serialize(SerializeMode.Binary, socialContact);
                    // The row must also match SocialId and SocialName. This only refreshes an
                    // existing row for the same account and never creates or retargets one.
                    sc.NonQuery("UPDATE SocialContact SET SocialContact=@SocialContact,CacheUpdateTime=@CacheUpdateTime,Active=@Active where Email=@Email and Name=@Name and Type=@Type and SocialId=@SocialId and SocialName=@SocialName",
                        new Dictionary<string, object>()
                        {
                            {"Email",sender.Email}, 
                            {"Name",sender.Name},
                            {"Type",socialContact.ProviderName},
                            {"SocialId",socialContact.SocialId},
                            {"SocialName",socialContact.SocialUserName},
                            {"SocialContact",serContact},
                            {"CacheUpdateTime",DateTime.UtcNow},
                            {"Active",socialContact.IsActiveConnection}
                        });
                    LoggerManager.Logger.Debug("Social Contact cached.", sender);
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Error(String.Format("Error Cache SocialContact {0} {1}", ex, sender, socialContact.ProviderName));
                }
            });
        }

        /// <summary>
        /// Cache a summary of social contact, this contains avatar, title, phone and location only,
        /// use this for a fast, low cost of memory resource and network
        /// </summary>
        /// <param name="socialContact">the social contact to cache</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CacheSocialContactSommary(SolvaTraSocialContact socialContact)
        {
            if (socialContact == null) { return; }
            ThreadPool.QueueUserWorkItem(e =>
            {
                try
                {
                    DBCache sc = new DBCache();
                    byte[] serContact = null;
                    // Without an avatar, SocialAvatar is set to null rather than left unchanged.
                    if (socialContact.Avatar != null) { serContact = SerializationHelper.Serialize(SerializeMode.Binary, socialContact.Avatar); }
                    // A missing Location entry is stored as is, so the column may become empty or
                    // null.
                    string location = CommonUtilities.GetValue(socialContact.AdditionalProperties, "Location");
                    // The summary is keyed by Email and Name only, so every provider row for that
                    // person gets the same summary values. IsSummary=1 marks the rows that
                    // GetSocialContactSummary will read.
                    sc.NonQuery("UPDATE SocialContact SET SocialLocation=@SocialLocation,SocialTitle=@SocialTitle,SocialPhone=@SocialPhone,SocialAvatar=@SocialAvatar,IsSummary=1 where Email=@Email and Name=@Name",
                        new Dictionary<string, object>()
                        {
                            {"Email",socialContact.Email}, 
                            {"Name",socialContact.DisplayName},
                            {"SocialLocation",location},
                            {"SocialTitle",socialContact.Title},
                            {"SocialPhone",socialContact.PhoneNumber},
                            {"SocialAvatar",serContact}
                        });
                    LoggerManager.Logger.Debug("Social Contact Summary cached.", socialContact.Email, socialContact.DisplayName);
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Error(String.Format("Error Cache SocialContact Summary {0} {1} {2}", ex, socialContact.Email, socialContact.DisplayName));
                }
            });
        }

        /// <summary>
        /// retrieve a social contact summary, the return object will miss many properties, say feed data
        /// </summary>
        /// <param name="email">email of Person</param>
        /// <param name="name">name of Person</param>
        /// <returns>summary of social contact</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SolvaTraSocialContact GetSocialContactSummary(string email, string name)
        {
            try
            {
                DBCache sq = new DBCache();
                Dictionary<string, object> dic = new Dictionary<string, object> { { "Email", email }, { "Name", name } };
                // Only rows that carry a summary and are active qualify. With several providers,
                // LIMIT 1 returns one of them, in no defined order.
                DataTable dt = sq.Select("SELECT SocialEmail,SocialName,SocialTitle,SocialPhone,SocialLocation,SocialAvatar FROM SocialContact where Email=@Email and Name=@Name and IsSummary=1 and Active=1 LIMIT 1", dic);
                if (dt != null && dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    Image avatar = null;
                    if (!row.IsNull("SocialAvatar"))
                    {
                        avatar = SerializationHelper.Deserialize<Image>(SerializeMode.Binary, (byte[])row["SocialAvatar"]);
                    }
                    // Only the summary columns are filled. Feed items and other profile data stay
                    // unset, and DisplayName and Email come from the arguments, not the row.
                    return new SolvaTraSocialContact()
                    {
                        Avatar = avatar,
                        DisplayName = name,
                        Email = email,
                        Title = row.Field<string>("SocialTitle"),
                        AdditionalProperties = { { "Location", row.Field<string>("SocialLocation") } },
                        PhoneNumber = row.Field<string>("SocialPhone")
                    };
                }
            }
            catch (Exception e)
            {
                LoggerManager.Logger.Error("Error Retrieve Social Contact Summary", e, email, name);
            }

            return null;
        }
        #endregion

        #region FeedItems
        /// <summary>
        /// retrieve feed items for a social contact
        /// </summary>
        /// <param name="socialContact">contact whose feed items to retireve</param>
        /// <returns>feed items, null if no item exist or no corresponding feed items</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SolvaTraFeedItem[] GetFeedItems(SolvaTraSocialContact socialContact)
        {
            DateTime dataTime;
            return GetFeedItems(socialContact, out dataTime);
        }

        /// <summary>
        /// retrieve feed items for a social contact
        /// </summary>
        /// <param name="socialContact">contact whose feed items to retireve</param>
        /// <param name="dataTime">the data time of the cached feed items</param>
        /// <returns>feed items, null if no item exist or no corresponding feed items</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SolvaTraFeedItem[] GetFeedItems(SolvaTraSocialContact socialContact, out DateTime dataTime)
        {
            // The contact must not be null. Its ProviderName and SocialId are the feed key.
            return GetFeedItems(socialContact.ProviderName, socialContact.SocialId, out dataTime);
        }

        /// <summary>
        /// retrieve feed items for an online account
        /// </summary>
        /// <param name="providerName">name of the provider</param>
        /// <param name="socialId">id of the social contact</param>
        /// <returns>feed items, null if no item exist or no corresponding feed items</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SolvaTraFeedItem[] GetFeedItems(string providerName, string socialId)
        {
            DateTime dataTime;
            return GetFeedItems(providerName, socialId, out dataTime);
        }

        /// <summary>
        /// retrieve feed items for an online account
        /// </summary>
        /// <param name="providerName">name of the provider</param>
        /// <param name="socialId">id of the social contact</param>
        /// <param name="dataTime">the data time of the cached feed items</param>
        /// <returns>feed items, null if no item exist or no corresponding feed items</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SolvaTraFeedItem[] GetFeedItems(string providerName, string socialId, out DateTime dataTime)
        {
            try
            {
                DBCache sq = new DBCache();
                Dictionary<string, object> dic = new Dictionary<string, object>()
                {
                    {"Type",providerName}, 
                    {"SocialId",socialId}, 
                };
                // Feeds are keyed by provider and SocialId, not by email, so one feed row serves
                // every correspondent mapped to that account.
                DataTable dt = sq.Select("SELECT CacheUpdateTime,FeedItems FROM SocialFeed where Type=@Type and SocialId=@SocialId", dic);
                if (dt != null && dt.Rows.Count > 0)
                {
                    return GetFeedsFromRow(dt.Rows[0], out dataTime);
                }
            }
            catch (Exception e)
            {
                LoggerManager.Logger.Error("Error Retrieve FeedItems", e, providerName, socialId);
            }

            // With no feed row or on failure, dataTime is DateTime.MinValue, which callers can
            // treat as never cached.
            dataTime = default(DateTime);
            return null;
        }

        /// <summary>
        /// save the given feed items for the given social contact
        /// </summary>
        /// <param name="feedItems">the feed items to save</param>
        /// <param name="contact">the social contact</param>
        /// <returns>whether it is cache successfully</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CacheFeedItems(SolvaTraFeedItem[] feedItems, SolvaTraSocialContact contact)
        {
            // The contact must not be null, and its ProviderName and SocialId select the feed row.
            return CacheFeedItems(feedItems, contact.ProviderName, contact.SocialId, contact.SocialUserName);
        }

        /// <summary>
        /// save the given feed items for an online account
        /// </summary>
        /// <param name="feedItems">the feed items to save</param>
        /// <param name="providerName">name of the provider</param>
        /// <param name="socialId">id of the social contact</param>
        /// <param name="socialName">social name</param>
        /// <returns>whether it is cache successfully</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CacheFeedItems(SolvaTraFeedItem[] feedItems, string providerName, string socialId, string socialName = null)
        {
            try
            {
                DBCache sq = new DBCache();
                // The full array is stored as one binary blob and read back as a unit by
                // GetFeedsFromRow.
                byte[] bfs = SerializationHelper.Serialize(SerializeMode.Binary, feedItems);
                // INSERT OR REPLACE swaps the whole stored feed for this one. Rows that conflict
                // on the table's unique key are replaced, not merged.
                sq.NonQuery("INSERT OR REPLACE INTO SocialFeed(Type,SocialId,SocialName,FeedItems,CacheUpdateTime) values(@Type,@SocialId,@SocialName,@FeedItems,@CacheUpdateTime)",
                    new Dictionary<string, object>()
                    {
                        {"Type",providerName}, 
                        {"SocialId",socialId}, 
                        {"SocialName",socialName}, 
                        {"FeedItems",bfs}, 
                        {"CacheUpdateTime",DateTime.UtcNow}
                    });
                LoggerManager.Logger.Debug("Social feeds cached.", providerName, socialId, socialName);
                // Unlike the contact writers, this runs synchronously, so true means the statement
                // completed.
                return true;
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Error Cache Feeds", ex, providerName, socialId, socialName);
                return false;
            }
        }

        /// <summary>
        /// This turns a SocialFeed row into items plus their cache time. A null time becomes
        /// DateTime.MinValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SolvaTraFeedItem[] GetFeedsFromRow(DataRow row, out DateTime dataTime)
        {
            if (row.IsNull("CacheUpdateTime"))
            {
                dataTime = default(DateTime);
            }
            else
            {
                dataTime = (DateTime)row["CacheUpdateTime"];
            }
            if (!row.IsNull("FeedItems"))
            {
                return SerializationHelper.Deserialize<SolvaTraFeedItem[]>(SerializeMode.Binary, (byte[])row["FeedItems"]);
            }

            // A row without item data returns an empty array rather than null. This is how a
            // cached empty feed is told apart from no cache entry.
            return new SolvaTraFeedItem[0];
        }
        #endregion

        #region Private helper
        /// <summary>
        /// Unlike the overload below, this applies no age limit. It also copies the cache time into
        /// LastContactUpdateTime. A null CacheUpdateTime makes the cast throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SolvaTraSocialContact GetContactFromRow(DataRow row)
        {
            bool active = (bool)row["Active"];
            DateTime cacheTime = (DateTime)row["CacheUpdateTime"];
            if (!row.IsNull("SocialContact"))
            {
                var res = SerializationHelper.Deserialize<SolvaTraSocialContact>(SerializeMode.Binary, (byte[])row["SocialContact"]);
                res.IsActiveConnection = active;
                res.LastContactUpdateTime = cacheTime;
                return res;
            }

            // A row without a serialized contact yields null, and GetSocialContacts adds that null
            // to its list as is.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SolvaTraSocialContact GetContactFromRow(DataRow row, TimeSpan OutDatedTime, out string socialId, out bool active)
        {
            // This is filled before the freshness check, so it is set even when null is returned.
            socialId = row["SocialId"].ToString();
            active = (bool)row["Active"];
            // The contact counts as fresh only when the age is strictly below the limit. For
            // example, with a limit of 1 hour, a row cached 10 minutes ago is returned, and one
            // cached 2 hours ago gives null. A missing time or blob also gives null.
            if (!row.IsNull("CacheUpdateTime") && !row.IsNull("SocialContact") && (DateTime.UtcNow - (DateTime)row["CacheUpdateTime"]) < OutDatedTime)
            {
                var res = SerializationHelper.Deserialize<SolvaTraSocialContact>(SerializeMode.Binary, (byte[])row["SocialContact"]);
                // The stored Active column overrides whatever flag was serialized with the
                // contact.
                res.IsActiveConnection = active;
                return res;
            }

            return null;
        }

        #endregion

        #region For PeopleView
        /// <summary>
        /// Retireve social contacts containing feed items for a given email sender
        /// </summary>
        /// <remarks>used to get social contacts for PeopleView</remarks>
        /// <param name="sender">email sender</param>
        /// <returns>social contacts containing feed items</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<SolvaTraSocialContact> GetSocialContactsWithFeeds(SolvaTraEmailSender sender)
        {
            LoggerManager.Logger.Debug("Entering GetSocialContactsWithFeeds.", sender);

            // These are the cached contacts for every provider of this sender, with no freshness
            // filter.
            IEnumerable<SolvaTraSocialContact> contacts = GetSocialContacts(sender);
            if (contacts != null)
            {
                try
                {
                    foreach (SolvaTraSocialContact contact in contacts)
                    {
                        DateTime dataTime;
                        SolvaTraFeedItem[] feedItems = GetFeedItems(contact, out dataTime);
                        // Null means no feed row or a failure, and then any existing FeedItems are
                        // left untouched. An empty array still replaces them.
                        if (feedItems != null)
                        {
                            contact.FeedItems = feedItems;
                            contact.LastFeedsUpdateTime = dataTime;
                        }
                    }
                    // Any exception while attaching feeds discards all contacts, and the method
                    // returns null.
                    return contacts;
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Error(String.Format("Error Retreive Social Contact {0} {1}", ex, sender));
                }
            }

            return null;
        }

        /// <summary>
        /// Retireve all cached social contacts by the given email sender
        /// </summary>
        /// <param name="sender">email sender</param>
        /// <returns>social contacts associated with the given email sender</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<SolvaTraSocialContact> GetSocialContacts(SolvaTraEmailSender sender)
        {
            try
            {
                DBCache sq = new DBCache();
                Dictionary<string, object> dic = new Dictionary<string, object> { { "Email", sender.Email }, { "Name", sender.Name } };
                DataTable dt = sq.Select("SELECT Active,CacheUpdateTime,SocialContact FROM SocialContact where Email=@Email and Name=@Name", dic);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The list is pre-sized to the row count because there is one entry per row,
                    // including null entries.
                    var list = new List<SolvaTraSocialContact>(dt.Rows.Count);
                    foreach (DataRow row in dt.Rows)
                    {
                        SolvaTraSocialContact contact = GetContactFromRow(row);
                        list.Add(contact);
                    }
                    return list;
                }
            }
            catch (Exception e)
            {
                LoggerManager.Logger.Error("Error Retrieve Social Contacts", e, sender);
            }

            // Null covers both no cached rows and a logged failure. An empty list is never
            // returned.
            return null;
        }
        #endregion
    }
}
