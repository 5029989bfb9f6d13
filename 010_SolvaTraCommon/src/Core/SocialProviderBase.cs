/*
 * Shared base for social providers, in which each instance owns a two-thread work pool. The public
 * lookups (contact by id, contact by email, feeds) queue work on that pool and call an abstract
 * hook that a subclass implements. Results go to the caller's callback along with the caller's
 * operation Guid. If a hook throws synchronously, the error is logged and the callback gets null,
 * so the caller still receives a reply. Login runs the subclass login, stores its result under a
 * per-provider config key and broadcasts a logged-in event. Feed-item clicks arrive through a
 * context event and reach the provider whose name matches.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SolvaTra.AddinCommon.Context.Events;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.FeedItems;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;

using System.Runtime.CompilerServices;
namespace SolvaTra.Common.Core
{
    public abstract class SocialProviderBase : ISocialProvider
    {
        /// <summary>
        /// Two worker threads reserved for this provider's lookups. The constructor creates and
        /// starts them, and subclasses reach them through ThreadPool.
        /// </summary>
        private readonly SolvaTraThreadPool _threadPool;

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected SocialProviderBase()
        {
            // ProviderName is abstract and is read during base construction, so the subclass
            // override runs before the subclass constructor body and must not rely on state set
            // there.
            _threadPool = new SolvaTraThreadPool(2, String.Format(Res.Get(SID.ProviderIOThreadName), ProviderName));
			_threadPool.Start();
            // Every provider instance subscribes to the one shared click event;
            // SocialProviderBase_Event filters by provider name.
            SolvaTraContext.Context.GetEventHolder<FeedItemActionClickEventArgs>().Event += new EventHandler<FeedItemActionClickEventArgs>(SocialProviderBase_Event);
        }

        public double Priority { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual System.Windows.Forms.Control GetLoginControl()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string GetSocialTypeText(SocialDataTypes type)
        {
            // Maps the five known data types to localized labels. Any other value falls back to
            // the enum's ToString text. GetSocialTypeTooltip below follows the same pattern.
            switch(type)
            {
                case SocialDataTypes.Info:
                    return Res.Get(SID.Personal);
                case SocialDataTypes.UserFeed:
                    return Res.Get(SID.UserFeeds);
                case SocialDataTypes.Documents:
                    return Res.Get(SID.Documents);
                case SocialDataTypes.Emails:
                    return Res.Get(SID.Emails);
                case SocialDataTypes.CombinedData:
                    return Res.Get(SID.Combined);
            }
            return type.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string GetSocialTypeTooltip(SocialDataTypes type)
        {
            switch (type)
            {
                case SocialDataTypes.Info:
                    return Res.Get(SID.PersonalToolTip);
                case SocialDataTypes.UserFeed:
                    return Res.Get(SID.UserFeedsToolTip);
                case SocialDataTypes.Documents:
                    return Res.Get(SID.DocumentsToolTip);
                case SocialDataTypes.Emails:
                    return Res.Get(SID.EmailsToolTip);
                case SocialDataTypes.CombinedData:
                    return Res.Get(SID.CombinedToolTip);
            }
            return type.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual System.Drawing.Image GetSocialTypeImage(SocialDataTypes type)
        {
			if (type == SocialDataTypes.CombinedData)
			{
                return null;
            }
            return null;
        }

		public abstract bool IsLogedIn();

		public abstract void SearchSocialContact(string name,string email,Action<SolvaTraSocialContact[]> callback);
        
        [MethodImpl(MethodImplOptions.NoInlining)]
		public void GetContactById(string socialId, SolvaTraEmailSender sender, string connectionSourceProviderName, bool isActiveConnection, Guid operationId, Action<SolvaTraEmailSender, SolvaTraSocialContact, Guid> callback)
        {
            // The lookup runs on the provider's pool, so this method returns at once and callback
            // runs on whichever thread the subclass completes on.
            ThreadPool.QueueWorkItem(() =>
            {
                try
                {
                    // The args carry the sender's email and name, the connection source and the
                    // caller's Guid into the subclass. SocialContact and OperationGuid from the
                    // args given to onComplete are forwarded to callback.
                    var args = new GetSocialContactCompleteArgs 
                                                    { 
                                                        OperationGuid =  operationId, 
                                                        Email = sender.Email, 
                                                        DisplayName = sender.Name,
                                                        SourceProviderName = connectionSourceProviderName,
                                                        ActiveChoise = isActiveConnection 
                                                    };

                    GetSocialContactById(socialId, args, (x) =>
                        {
                            callback.Invoke(sender, x.SocialContact, x.OperationGuid);
                        });
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown synchronously by GetSocialContactById land here. The
                    // caller still gets a null contact tagged with the original operation Guid, so
                    // it can match the reply to its request.
                    LoggerManager.Logger.Error(String.Format(Res.Get(SID.ErrorWhileTryingToDownloadContactInformation), ex));
                    callback.Invoke(sender, null, operationId);
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void GetFeeds(SolvaTraSocialContact solvaTraSocialContact, Guid operationId, Action<SolvaTraSocialContact, SolvaTraFeedItem[], Guid> callback)
		{
			ThreadPool.QueueWorkItem(() =>
			{
				try
				{
					PreformGetFeeds(solvaTraSocialContact, (feeds) =>
					{

						// Stamps each returned feed with this provider's name, so that later click
						// events on those items route back here. A null or empty array is
						// forwarded unchanged.
						if (!CommonUtilities.IsNullOrEmpty(feeds))
							foreach (var feed in feeds) feed.ProviderName = this.ProviderName;

						callback(solvaTraSocialContact, feeds, operationId);
					});

				}
				catch (Exception ex)
				{
					// As in GetContactById, a synchronous failure still answers the caller with
					// null feeds and the same Guid.
					LoggerManager.Logger.Error(String.Format(Res.Get(SID.ErrorWhileTryingToGetContactFeeds), ex));
					callback(solvaTraSocialContact, null, operationId);
				}
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetSocialContactByEmail(SolvaTraEmailSender sender, Guid operationId, Action<SolvaTraEmailSender, SolvaTraSocialContact, Guid> callback)
		{
			ThreadPool.QueueWorkItem(() =>
			{
				try
				{
					// No cached data from other providers is passed. The source is this provider
					// and ActiveChoise is false, whereas in GetContactById the caller supplies
					// both.
					PreformGetSocialContact(sender.Name, sender.Email, null, new GetSocialContactCompleteArgs
					{
						OperationGuid = operationId,
						Email = sender.Email,
						DisplayName = sender.Name,
                        SourceProviderName = ProviderName,
                        ActiveChoise = false
					},
					args => { callback(sender, args.SocialContact, args.OperationGuid); });
				}
				catch (Exception ex)
				{
					LoggerManager.Logger.Error(String.Format(Res.Get(SID.ErrorWhileTryingToGetContactInformation), ex));
					callback(sender, null, operationId);
				}
			});
		}

		protected string ConfigPropName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Per-provider configuration key, e.g. a ProviderName of "Foo" gives "FooConfig".
                // Login writes under this key and GetProviderData reads it.
                return String.Format("{0}Config", ProviderName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void RunFeedItemAction(SolvaTraFeedItem feedItem, string action)
        {

        }

		protected SolvaTraThreadPool ThreadPool
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _threadPool;
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetProviderData()
        {
            // Returns what Login last stored for this provider under ConfigPropName.
            return SocialConfigurationManager.GetConfiguration(ConfigPropName);
        }

        protected SolvaTraSocialContact EmptySocialContact
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return SolvaTraSocialContact.GetEmpty(this.ProviderName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SocialProviderBase_Event(object sender, FeedItemActionClickEventArgs e)
        {
            // Every provider receives every click. Only a provider whose name equals the one
            // stamped on the item in GetFeeds runs the action.
            if (this.ProviderName == e.FeedItem.ProviderName)
                this.RunFeedItemAction(e.FeedItem, e.Action);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Login()
        {
            // Does nothing when already logged in. Otherwise the subclass result is saved before
            // IsLogedIn is checked again, so the stored data is written whether or not login
            // succeeded.
            if(!IsLogedIn())
            {
                LoggerManager.Logger.Debug(Res.Get(SID.ClickEventDoLogin), this.ProviderName);
          
                var resultData = PreformLogin();

                SocialConfigurationManager.SetConfiguration(this.ConfigPropName, resultData);
                if (IsLogedIn())
                {
                    LoggerManager.Logger.Info(Res.Get(SID.ClickEventLogedOn), this.ProviderName);

                    var msg = new SocialProviderLogedInEventArgs();
                    msg.SocialProviderName = this.ProviderName;
                    // Other listeners learn of the login through the shared context, which
                    // identifies the provider by SocialProviderName.
                    SolvaTraContext.Context.Invoke(this, msg, true, false);
                }
                else
                {
                    LoggerManager.Logger.Info(Res.Get(SID.ClickEventTryLogInFail), this.ProviderName);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string BuildHtmlDescription(string description)
        {
            if (String.IsNullOrEmpty(description))
                return String.Empty;


            var result = new StringBuilder();
            // lastIndex marks the end of the previous match. Regex matches come in order without
            // overlap, so the text between them is appended before each link.
            int lastIndex = 0;
            foreach (Match y in Regex.Matches(description, @"((www\.|(http|https|ftp|news|file)+\:\/\/)[-A-Za-z0-9_\+.]{1,}\.[-A-Za-z0-9_?&#;=~_\/.]{1,})"))
            {
                result.Append(WebUtility.HtmlEncode(description.Substring(lastIndex, y.Index - lastIndex)));
                var link = WebUtility.HtmlEncode(y.Value);
                result.AppendFormat(@"<a href=""{0}"">{0}</a>", link);
                lastIndex = y.Index + y.Length;
            }
            // Appends the text after the last match, or the whole encoded input when nothing
            // matched.
            result.Append(WebUtility.HtmlEncode(description.Substring(lastIndex)));

            return result.ToString(); 
        }

        /// <summary>
        /// State handed to subclass lookups and returned through onComplete. OperationGuid lets
        /// callers pair a reply with its request.
        /// </summary>
        protected class GetSocialContactCompleteArgs
        {
            public SolvaTraSocialContact SocialContact { get; set; }
            public bool QuietMode { get; set; }
            public Guid OperationGuid { get; set; }
            public string Email { get; set; }
            public string DisplayName { get; set; }
            public bool ActiveChoise { get; set; }
            public bool IsFromCache { get; set; }
            public string SourceProviderName { get; set; }
        }

		/// <summary>
		/// The returned string is stored by Login as this provider's configuration.
		/// </summary>
		protected abstract string PreformLogin();

		protected abstract void GetSocialContactById(string socialId,GetSocialContactCompleteArgs args, System.Action<GetSocialContactCompleteArgs> onComplete);

        protected abstract void PreformGetSocialContact(string name, string email, SolvaTraSocialContact cachedDataFromOtherProviders,GetSocialContactCompleteArgs args,Action<GetSocialContactCompleteArgs> onComplete);

        /// <summary>
        /// Subclasses report feeds through callback, and GetFeeds stamps ProviderName on them
        /// before forwarding.
        /// </summary>
        protected abstract void PreformGetFeeds(SolvaTraSocialContact socialContact, Action<SolvaTraFeedItem[]> callback);
        
		public abstract System.Drawing.Image GetIconImage();

		public abstract string ProviderName { get; }

		public abstract System.TimeSpan MaxFeedCacheTime { get; }

		public abstract System.TimeSpan MaxContactCacheTime { get; }

		public abstract SocialDataTypes[] SupportedDataTypes { get; }

		// The newer ISocialProvider members (profiles by SocialProfileId); each provider implements them.
		public abstract SolvaTra.Common.Config.Account.AccountSettings Account { get; }

		public abstract SolvaTra.Common.Enums.ConnectionState ConnectionState { get; }

		public abstract bool SupportFeeds { get; }

		public abstract void SearchSocialProfile(Contact sender, string companyName, Action<SocialProfileId, SocialProfile> callback);

		public abstract void Ping(Action<SolvaTra.Common.Enums.ConnectionState> callback);

		public abstract void SearchSocialContact(string query, IOperationHandle operation, Action<SocialProfile[]> callback);

		public abstract void GetProfile(SocialProfileId profileId, Action<SocialProfile> callback);

		public abstract void GetFeeds(SocialProfileId profileId, Action<SocialFeedsCollection> callback);
    }
}
