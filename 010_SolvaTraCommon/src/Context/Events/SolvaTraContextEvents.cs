/*
 * Defines the argument types carried by context events, one class per event kind; EventHolder
 * keeps one holder per args type, so the class alone selects which subscribers run. Most types
 * store their constructor values in properties with private setters. Overrides of GetArgsString
 * feed the base ToString, which appends ", " and the returned text after the type name, explorer
 * id and guid; types without an override log only those parts.
 */
using System;
using System.Windows.Forms;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Context.Events
{
    #region Solvatra

    /// <summary>
    /// Carries the new setting value; for true, GetArgsString gives "Disable: True", so the logged
    /// text ends with ", Disable: True".
    /// </summary>
    public sealed class DisableStreamsFeatureSettingChangedEventArgs : SolvaTraContextEventArgs
    {
        public DisableStreamsFeatureSettingChangedEventArgs(bool disableStreamsFeature)
        {
            DisableStreamsFeature = disableStreamsFeature;
        }

        public bool DisableStreamsFeature { get; private set; }

        protected override string GetArgsString()
        {
            return "Disable: " + DisableStreamsFeature;
        }
    }

    #endregion

    #region Producteev

    /// <summary>
    /// Carries no data; the type alone tells subscribers what was requested.
    /// </summary>
    public sealed class OpenExportTasksToProducteevEventArgs : SolvaTraContextEventArgs
    {
        public OpenExportTasksToProducteevEventArgs()
        {
        }
    }

    public sealed class OpenProducteevTourEventsArgs : SolvaTraContextEventArgs
    {
        public OpenProducteevTourEventsArgs(bool showAnyway)
        {
            ShowAnyway = showAnyway;
        }

        public bool ShowAnyway { get; private set; }
    }

    #endregion

    #region Global Cache

    public sealed class ProducteevProvidersChangedEventArgs : SolvaTraContextEventArgs
    {
        public ProducteevProvidersChangedEventArgs()
        {
        }
    }

    public sealed class GlobalCacheChangedEventArgs : SolvaTraContextEventArgs
    {
        public GlobalCacheChangedEventArgs()
        {
        }
    }

    public sealed class InstallNewUpdatePressedEventArgs : SolvaTraContextEventArgs
    {
        public InstallNewUpdatePressedEventArgs()
        {

        }
    }

    #endregion

    #region ServiceProvider

    public sealed class ManageServiceProvidersEventArgs : SolvaTraContextEventArgs
    {
        /// <summary>
        /// dialogOwner defaults to null, so callers without a window can raise the event;
        /// GetArgsString then yields "Owner: " with nothing after it.
        /// </summary>
        public ManageServiceProvidersEventArgs(IWin32Window dialogOwner = null)
        {
            DialogOwner = dialogOwner;
        }

        public IWin32Window DialogOwner { get; private set; }

        protected override string GetArgsString()
        {
            return "Owner: " + DialogOwner;
        }
    }

    public sealed class ProviderServerInfoUpdatedEventArgs : SolvaTraContextEventArgs
    {
        public ProviderServerInfoUpdatedEventArgs(IJiveServiceProvider provider)
        {
            Provider = provider;
        }

        public IJiveServiceProvider Provider { get; private set; }

        /// <summary>
        /// Formats the provider's SbsServerInfo, so Provider must be non-null whenever these args
        /// are logged.
        /// </summary>
        protected override string GetArgsString()
        {
            return Provider.SbsServerInfo.ToString();
        }
    }

    #endregion

    #region Connectivity images

    public sealed class RequestConnectivityCheckEventArgs : SolvaTraContextEventArgs
    {
        public RequestConnectivityCheckEventArgs(bool start)
        {
            Start = start;
        }

        public bool Start { get; private set; }

        protected override string GetArgsString()
        {
            return string.Format("Start={0}", Start);
        }
    }

    #endregion

    #region Other

    /// <summary>
    /// The only cancelable type here: an interceptor registered for it can set Cancel, and
    /// EventHolder then skips the Event subscribers. The constructor checks account with ArgChecker
    /// before storing it.
    /// </summary>
    public class BeforeAccountRemoveEventArgs : SolvaTraCancelableContextEventArgs
    {
        public BeforeAccountRemoveEventArgs(AccountSettings account)
        {
            ArgChecker.AssertArgNotNull(account, "account");

            Account = account;
        }
        
        public AccountSettings Account { get; private set; }
    }

    public sealed class OfficeThemeChangedEventArgs : SolvaTraContextEventArgs
    {
        public OfficeThemeChangedEventArgs(OfficeColorTheme newTheme)
        {
            Theme = newTheme;
        }

        public OfficeColorTheme Theme { get; private set; }

        protected override string GetArgsString()
        {
            return "Theme: " + Theme;
        }
    }

    /// <summary>
    /// Unlike the other types, OriginalGuid has a public setter and can only be set after
    /// construction; the explorer id goes into the base SenderExplorerId, which the base ToString
    /// prints as hex.
    /// </summary>
    public sealed class SearchOutlookFeedsEventArgs : SolvaTraContextEventArgs
    {
        /// <summary>
        /// If set to something other than Guid.Empty it is the Guid of a send/receive command that is 
        /// triggering the search for new feeds. This must uniquely identify the send/receive command.
        /// </summary>
        public Guid OriginalGuid { get; set; }

        public SearchOutlookFeedsEventArgs(IntPtr explorerObjId)
        {
            SenderExplorerId = explorerObjId;
        }

        protected override string GetArgsString()
        {
            return "OrgGuid: " + OriginalGuid;
        }
    }

    public sealed class UserNameChangedEventArgs : SolvaTraContextEventArgs
    {
        /// <summary>
        /// ProviderUniqueId is stored as given; a null value logs as "Provider: " with nothing
        /// after it.
        /// </summary>
        public string ProviderUniqueId { get; private set; }

        public UserNameChangedEventArgs(string providerUniqueId)
        {
            ProviderUniqueId = providerUniqueId;
        }

        protected override string GetArgsString()
        {
            return string.Format("Provider: {0}", ProviderUniqueId);
        }
    }

    public sealed class ConnectionStateChangedEventArgs : SolvaTraContextEventArgs
    {
        public AccountSettings Account { get; private set; }

        public ConnectionState OldConnectionState { get; private set; }

        public ConnectionState NewConnectionState { get; private set; }

        /// <summary>
        /// Keeps both states so handlers can react to the transition; logged as "Provider:
        /// &lt;account&gt; 'old'-&gt;'new'".
        /// </summary>
        public ConnectionStateChangedEventArgs(AccountSettings account, ConnectionState oldConnectionState, ConnectionState newConnectionState)
        {
            Account = account;
            OldConnectionState = oldConnectionState;
            NewConnectionState = newConnectionState;
        }

        protected override string GetArgsString()
        {
            return string.Format("Provider: {0} '{1}'->'{2}'", Account, OldConnectionState, NewConnectionState);
        }
    }

    #endregion
}
